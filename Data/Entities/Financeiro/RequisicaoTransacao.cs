/*
 * Root of the XML transaction request: XmlSerializer writes it as requisicao-transacao with the
 * sections dados-ec, dados-portador, dados-pedido and forma-pagamento, then url-retorno, autorizar
 * and capturar as text, in declaration order.
 */
using System.Xml.Serialization;

namespace Data.Entities.Financeiro
{
    [XmlRoot("requisicao-transacao")]
    public class RequisicaoTransacao
    {
        [XmlElement("dados-ec")]
        public DadosEc DadosEc { get; set; }
        [XmlElement("dados-portador")]
        public DadosPortador DadosPortador { get; set; }
        [XmlElement("dados-pedido")]
        public DadosPedido DadosPedido { get; set; }
        [XmlElement("forma-pagamento")]
        public FormaPagamento FormaPagamento { get; set; }
        [XmlElement("url-retorno")]
        public string UrlRetorno { get; set; }
        /// <summary>
        /// Autorizar and Capturar are strings, so the exact text sent is whatever the caller
        /// assigns.
        /// </summary>
        [XmlElement("autorizar")]
        public string Autorizar { get; set; }
        [XmlElement("capturar")]
        public string Capturar { get; set; }
    }
}
