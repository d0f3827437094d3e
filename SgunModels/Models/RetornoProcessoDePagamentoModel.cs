/*
 * Result of a payment step holding boleto HTML and a message.
 */
namespace SgunModels.Models
{
    public class RetornoProcessoDePagamentoModel
    {
        public string HtmlBoleto { get; set; }
        public string Mensagem { get; set; }
    }
}
