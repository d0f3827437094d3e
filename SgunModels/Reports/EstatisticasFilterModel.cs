/*
 * Statistics filter with an id, a cancelled flag, a period range and a payment period range.
 * Filtros nests another EstatisticasFilterModel, so a filter can carry a further filter of the
 * same type to any depth.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticasFilterModel
    {
        public int Id { get; set; }
        public bool Cancelada { get; set; }
        public DateTime PeriodoDe { get; set; }
        public DateTime PeriodoAte { get; set; }
        public DateTime PeriodoPagamentoDe { get; set; }
        public DateTime PeriodoPagamentoAte { get; set; }
        public EstatisticasFilterModel Filtros { get; set; }
    }
}
