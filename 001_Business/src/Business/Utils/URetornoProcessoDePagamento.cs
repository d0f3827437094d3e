/*
 * Carries the result of a payment step: a message, the boleto HTML and a payment link.
 */
namespace Business.Utils
{
    public class URetornoProcessoDePagamento
    {
        public string Mensagem { get; set; }
        public string HtmlBoleto { get; set; }
        public string LinkPagamento { get; set; }
    }
}
