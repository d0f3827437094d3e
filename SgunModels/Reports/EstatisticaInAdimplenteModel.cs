/*
 * Counts of total, paid-up, defaulting and pending entries with per-category rows, where Total is
 * stored rather than derived from the parts.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticaInAdimplenteModel
    {
        public int Total { get; set; }
        public int TotalAdimplentes { get; set; }
        public int TotalInadimplentes { get; set; }
        public int TotalPendentes { get; set; }
        public List<EstatisticaCategoriaModel> Dados { get; set; }
    }
}
