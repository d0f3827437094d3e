/*
 * User counts (total, associates and non-associates) with per-category rows in Dados.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticaUsuariosModel
    {
        public int Total { get; set; }
        public int TotalAssociados { get; set; }
        public int TotalNaoAssociados { get; set; }
        public List<EstatisticaCategoriaModel> Dados { get; set; }
    }
}
