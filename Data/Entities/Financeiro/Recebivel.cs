/*
 * Receipt of a payment: date paid, amount, fee, discount, note, settlement kind as TipoBaixa and
 * the user involved, tied to its Pagamento.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class Recebivel
    {
        public Recebivel()
        {
        }

        /// <summary>
        /// Sets only Pagamento; Pagamento.Recebivel is not set here, so the other side must be
        /// assigned separately.
        /// </summary>
        public Recebivel(Pagamento pagamento)
        {
            Pagamento = pagamento;
        }

        public int Id { get; set; }
        public DateTime DataPagamento { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorTarifa { get; set; }
        public decimal Desconto { get; set; }
        public string Observacao { get; set; }
        public TipoBaixa TipoBaixa { get; set; }
        public virtual Pagamento Pagamento { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
