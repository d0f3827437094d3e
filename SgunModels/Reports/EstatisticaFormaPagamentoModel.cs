/*
 * Totals by payment method (boleto, card, cheque, deposit and cash), an overall Total and
 * per-category rows. Total is stored, not computed, so nothing here checks that it equals the sum
 * of the method totals.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticaFormaPagamentoModel
    {
        public decimal Total { get; set; }
        public decimal TotalBoleto { get; set; }
        public decimal TotalCartao { get; set; }
        public decimal TotalCheque { get; set; }
        public decimal TotalDeposito { get; set; }
        public decimal TotalDinheiro { get; set; }
        public List<EstatisticaCategoriaModel> Dados { get; set; }
    }
}
