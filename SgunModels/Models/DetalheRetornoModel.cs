/*
 * Plain property bag with no behavior: the amounts are decimal, and DataCredito is a non-nullable
 * DateTime, so it reads DateTime.MinValue until set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class DetalheRetornoModel
    {
        public int CodigoOcorrencia { get; set; }
        public string NossoNumero { get; set; }
        public string NumCarteira { get; set; }
        public string NomeSacado { get; set; }
        public decimal ValorTitulo { get; set; }
        public decimal ValorPago { get; set; }
        public decimal TarifaCobranca { get; set; }
        public DateTime DataCredito { get; set; }
    }
}
