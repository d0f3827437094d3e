/*
 * A received payment with date, amount paid, fee, discount, note, settlement type and the related
 * user.
 */
using System;
using Data.Entities.Financeiro;

namespace SgunModels.Models
{
    public class RecebivelModel
    {
        public int Id { get; set; }
        public DateTime DataPagamento { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorTarifa { get; set; }
        public decimal Desconto { get; set; }
        public string Observacao { get; set; }
        /// <summary>
        /// This is the TipoBaixa entity enum from Data.Entities.Financeiro, not
        /// EnumGlobalModel.TipoBaixa.
        /// </summary>
        public TipoBaixa TipoBaixa { get; set; }
        public UsuarioModel Usuario { get; set; }
    }
}
