/*
 * Cardholder section of the XML request, every value a string under hyphenated element names such
 * as codigo-seguranca and nome-portador.
 */
using System.Xml.Serialization;

namespace Data.Entities.Financeiro
{
    public class DadosPortador
    {
        [XmlElement("numero")]
        public string Numero { get; set; }
        [XmlElement("validade")]
        public string Validade { get; set; }
        [XmlElement("indicador")]
        public string Indicador { get; set; }
        [XmlElement("codigo-seguranca")]
        public string CodigoSeguranca { get; set; }
        [XmlElement("nome-portador")]
        public string Nome { get; set; }
    }
}
