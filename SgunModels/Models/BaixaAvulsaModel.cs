/*
 * Groups one DetalheRetorno with a payment id and a Cnab id.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BaixaAvulsaModel
    {
        public DetalheRetornoModel DetalheRetorno { get; set; }
        public int PagamentoId { get; set; }
        public int CnabId { get; set; }
    }
}
