/*
 * Holds one Boleto and one Cartao reference; both start null.
 */
namespace Data.Entities.Financeiro
{
    public class DadosPagamento
    {
        public Boleto Boleto { get; set; }
        public Cartao Cartao { get; set; }
    }
}
