/*
 * Payment-form section of the XML request with bandeira, produto and parcelas elements; parcelas
 * is a string, not a number.
 */
using System.Xml.Serialization;

namespace Data.Entities.Financeiro
{
    public class FormaPagamento
    {
        [XmlElement("bandeira")]
        public string Bandeira { get; set; }
        [XmlElement("produto")]
        public string Produto { get; set; }
        [XmlElement("parcelas")]
        public string Parcelas { get; set; }
    }
}
