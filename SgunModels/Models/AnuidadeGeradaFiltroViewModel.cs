/*
 * Holds a list of years, a list of AssociadoModel entries and a list of RegionalModel entries.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AnuidadeGeradaFiltroViewModel
    {
        public List<int> AnoAnuidade { get; set; }
        public List<AssociadoModel> CategoriaAssociado { get; set; }
        public List<RegionalModel> Regional { get; set; }
    }
}
