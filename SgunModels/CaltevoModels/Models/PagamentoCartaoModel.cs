/*
 * Groups receipt data with the card data of one payment.
 */
namespace CaltevoModels.Models
{
    public class PagamentoCartaoModel
    {
        public RecebimentoModel Recebimento { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
    }
}
