/*
 * XML fragment whose properties XmlSerializer writes as the numero and chave elements.
 */
using System.Xml.Serialization;

namespace Data.Entities.Financeiro
{
    public class DadosEc
    {
        [XmlElement("numero")]
        public string Numero { get; set; }
        [XmlElement("chave")]
        public string Chave { get; set; }
    }
}
