/*
 * Stores a remittance detail text for a Pagamento, keyed by PagamentoId, with its charge date.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class DetalheRemessaItau
    {
        public int Id { get; set; }
        public int PagamentoId { get; set; }
        public DateTime DataCobranca { get; set; }
        public string DetalheRemessa { get; set; }
    }
}
