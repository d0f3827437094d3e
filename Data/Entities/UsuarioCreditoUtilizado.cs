/*
 * One use of a UsuarioCredito, with an amount, a note and an optional charge, through a nullable
 * CobrancaId.
 */
using Data.Entities.Financeiro;

namespace Data.Entities
{
    public class UsuarioCreditoUtilizado
    {
        public int Id { get; set; }
        public int UsuarioCreditoId { get; set; }
        public virtual UsuarioCredito UsuarioCredito { get; set; }
        public int? CobrancaId { get; set; }
        public virtual Cobranca Cobranca { get; set; }
        public decimal Valor { get; set; }
        public string Observacao { get; set; }
    }
}
