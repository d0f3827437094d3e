/*
 * Order section of the XML request: number, amount, currency, date-time and language, all strings
 * that XmlSerializer writes exactly as assigned.
 */
using System.Xml.Serialization;

namespace Data.Entities.Financeiro
{
    public class DadosPedido
    {
        [XmlElement("numero")]
        public string Numero { get; set; }
        [XmlElement("valor")]
        public string Valor { get; set; }
        [XmlElement("moeda")]
        public string Moeda { get; set; }
        /// <summary>
        /// Property Data maps to the element data-hora; XML names follow the attributes, not the
        /// property names.
        /// </summary>
        [XmlElement("data-hora")]
        public string Data { get; set; }
        [XmlElement("idioma")]
        public string Linguagem { get; set; }
    }
}
