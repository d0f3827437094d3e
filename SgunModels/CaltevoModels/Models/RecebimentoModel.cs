/*
 * Receipt against one charge: CobrancaId, a PagSeguro hash, and the discount and received amounts
 * as decimals.
 */
namespace CaltevoModels.Models
{
    public class RecebimentoModel
    {
        public int CobrancaId { get; set; }
        public string HashPagSeguro { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorRecebido { get; set; }
    }
}
