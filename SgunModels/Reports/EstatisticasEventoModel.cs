/*
 * Event statistics that reuse the paid-up count model for registrants, coupons and used coupons,
 * plus receivable and received totals by payment method.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticasEventoModel
    {
        public EstatisticaInAdimplenteModel Incritos { get; set; }
        public EstatisticaInAdimplenteModel Cupons { get; set; }
        public EstatisticaInAdimplenteModel CuponsUsados { get; set; }
        public EstatisticaFormaPagamentoModel Receber { get; set; }
        public EstatisticaFormaPagamentoModel Recebido { get; set; }
    }
}
