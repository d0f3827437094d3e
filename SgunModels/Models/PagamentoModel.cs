/*
 * Payment record with an id, an active flag, the transaction timestamp and the chosen payment
 * option.
 */
using System;
using Data.Entities.Financeiro;

namespace SgunModels.Models
{
    public class PagamentoModel
    {
        public int Id { get; set; }
        public bool Ativo { get; set; }
        public DateTime DataTransacao { get; set; }
        /// <summary>
        /// This uses the OpcaoPagamento entity enum from Data.Entities.Financeiro, not the
        /// EnumGlobalModel version.
        /// </summary>
        public OpcaoPagamento OpcaoPagamento { get; set; }
    }
}
