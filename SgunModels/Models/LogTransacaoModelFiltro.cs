/*
 * Filter by Codigo, OpcaoPagamento and a date range; both bounds are non-nullable and read
 * DateTime.MinValue when unset.
 */
using System;

namespace SgunModels.Models
{
    public class LogTransacaoModelFiltro
    {
        public int Codigo { get; set; }
        public int OpcaoPagamento { get; set; }
        public DateTime DataCadastroInicio { get; set; }
        public DateTime DataCadastroFinal { get; set; }
    }
}
