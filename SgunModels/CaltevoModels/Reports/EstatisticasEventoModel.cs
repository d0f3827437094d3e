/*
 * Groups five statistic blocks from SgunModels.Reports. Incritos, Cupons and CuponsUsados share
 * EstatisticaInAdimplenteModel, while Receber and Recebido share EstatisticaFormaPagamentoModel.
 */
using SgunModels.Reports;

namespace CaltevoModels.Reports
{
    public class EstatisticasEventoModel
    {
        public EstatisticaInAdimplenteModel Incritos { get; set; }
        public EstatisticaFormaPagamentoModel Receber { get; set; }
        public EstatisticaFormaPagamentoModel Recebido { get; set; }
        public EstatisticaInAdimplenteModel Cupons { get; set; }
        public EstatisticaInAdimplenteModel CuponsUsados { get; set; }
    }
}
