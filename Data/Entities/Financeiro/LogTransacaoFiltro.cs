/*
 * Search criteria for LogTransacao by code, payment option and a DataCadastro range; unset dates
 * default to DateTime.MinValue.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class LogTransacaoFiltro
    {
        public int Codigo { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public DateTime DataCadastroInicio { get; set; }
        public DateTime DataCadastroFinal { get; set; }
    }
}
