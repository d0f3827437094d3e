/*
 * Input for recording receipt of a boleto charge. It pairs two charge ids with the token, hash,
 * received and discount amounts, receipt date, note and settlement type, and the amounts are not
 * range-checked.
 */
using System;

namespace SgunModels.Models
{
    public class ProcessarRecebimentoBoletoModel
    {
        public int CobrancaId { get; set; }
        public int CobrancaSgunId { get; set; }
        public string Token { get; set; }
        public string HashPagSeguro { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorRecebido { get; set; }
        public DateTime DataRecebimento { get; set; }
        public string Observacao { get; set; }
        public EnumGlobalModel.TipoBaixa TipoBaixa { get; set; }
        /// <summary>
        /// This is nullable so the payment option can be left unset, while TipoBaixa falls back to
        /// its enum's zero value.
        /// </summary>
        public EnumGlobalModel.OpcaoPagamento? OpcaoPagamento { get; set; }
    }
}
