// Stand-in for the CnElo client's ImportEstoque: one pharmacy stock lot as the CnElo service sends it (plain data).
using System;

namespace CnElo
{
    public class ImportEstoque
    {
        public string CD_PRODUTO { get; set; }
        public string CD_DISTRIBUIDOR { get; set; }
        public string NM_DISTRIBUIDOR { get; set; }
        public string TP_DISTRIBUIDOR { get; set; }
        public string CD_FARMACIA { get; set; }
        public string NM_FARMACIA { get; set; }
        public string NM_RED_FARMACIA { get; set; }
        public string TP_FARMACIA { get; set; }
        public string ED_ENTR_TIPO { get; set; }
        public string ED_ENTR_NOME { get; set; }
        public string ED_ENTR_NUM { get; set; }
        public string ED_ENTR_COMPLETO { get; set; }
        public string ED_ENTR_BAIRRO { get; set; }
        public string ED_ENTR_CIDADE { get; set; }
        public string ED_ENTR_ESTADO { get; set; }
        public string ED_ENTR_PAIS { get; set; }
        public string NM_PRODUTO { get; set; }
        public string NR_ANVISA { get; set; }
        public string NR_LOTE { get; set; }
        public DateTime DT_LOTE { get; set; }
        public DateTime DT_VALIDADE { get; set; }
        public int QT_LOTE { get; set; }
        public int QT_VOLUME_LOTE { get; set; }
        public string TP_LOG { get; set; }
    }
}
