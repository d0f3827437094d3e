/*
 * Identifies a record by id and bounds it with a start and an end DateTime.
 */
using System;

namespace CaltevoModels.Reports
{
    public class EstatisticaEventoReportModel
    {
        public int Id { get; set; }
        public DateTime PeriodoDe { get; set; }
        public DateTime PeriodoAte { get; set; }
    }
}
