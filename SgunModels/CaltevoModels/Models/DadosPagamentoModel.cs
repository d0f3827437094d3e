/*
 * Pairs a boleto model with a card model.
 */
using SgunModels.Models;

namespace CaltevoModels.Models
{
    public class DadosPagamentoModel
    {
        public BoletoModel Boleto { get; set; }
        public CartaoModel Cartao { get; set; }
    }
}
