/*
 * Counts plus per-regional figures; nothing ties the length of Regionais to the value arrays, so
 * callers must keep their indices aligned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EstatisticasModel
    {
        public int QtdUsuarios { get; set; }
        public int QtdAnuidades { get; set; }
        public int QtdEventos { get; set; }
        public int QtdInscritos { get; set; }
        public string[] Regionais { get; set; }
        public int[] ValoresPorRegional { get; set; }
        public int[][] ValoresMensalPorRegional { get; set; }
    }
}
