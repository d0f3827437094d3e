/*
 * Base payment record for a Cobranca, extended by Boleto and Cartao, with an active flag,
 * transaction time, payment option, an optional Recebivel and remittance details.
 */
using System;
using System.Collections.Generic;

namespace Data.Entities.Financeiro
{
    public class Pagamento
    {
        public Pagamento()
        {
        }

        /// <summary>
        /// Sets only this side; Cobranca.Pagamento is not updated here, and a null argument is
        /// stored as is.
        /// </summary>
        public Pagamento(Cobranca cobranca)
        {
            Cobranca = cobranca;
        }

        public int Id { get; set; }
        public bool Ativo { get; set; }
        public DateTime DataTransacao { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public virtual Cobranca Cobranca { get; set; }
        public virtual Recebivel Recebivel { get; set; }
        public virtual ICollection<DetalheRemessaItau> DetalheRemessaItau { get; set; }
    }
}
