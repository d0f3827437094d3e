/*
 * One labelled row of a statistics table: label, coupon, year, a registrant count held as a
 * decimal and five generic value columns. Valor1 to Valor5 have no descriptive names, so their
 * meaning is set by whatever code fills them.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticaCategoriaModel
    {
        public string Label { get; set; }
        public string Cupom { get; set; }
        public int Ano { get; set; }
        public decimal Inscritos { get; set; }
        public decimal Valor1 { get; set; }
        public decimal Valor2 { get; set; }
        public decimal Valor3 { get; set; }
        public decimal Valor4 { get; set; }
        public decimal Valor5 { get; set; }
    }
}
