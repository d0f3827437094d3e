/*
 * An invoice with payment option, net amount, paid flag and optional payment date, linked to an
 * AssociadoInscricao, a Pessoa and its FaturaItem lines.
 */
using System;
using System.Collections.Generic;
using Data.Entities.Financeiro;

namespace Data.Entities
{
    public class Fatura
    {
        public int Id { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public decimal ValorLiquido { get; set; }
        public bool Pago { get; set; }
        /// <summary>
        /// Nullable and separate from Pago; nothing here keeps the two in step.
        /// </summary>
        public DateTime? DataPagamento { get; set; }
        public virtual AssociadoInscricao AssociadoInscricao { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual ICollection<FaturaItem> ListaFaturaItem { get; set; }
    }
}
