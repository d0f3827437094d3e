/*
 * One log entry tying a CobrancaId to a numeric Codigo, a date, a description, an integer
 * OpcaoPagamento and a URL.
 */
using System;

namespace SgunModels.Models
{
    public class LogTransacaoModel
    {
        public int Id { get; set; }
        public int CobrancaId { get; set; }
        public int Codigo { get; set; }
        public DateTime DataCadastro { get; set; }
        public string DescricaoTransacao { get; set; }
        public int OpcaoPagamento { get; set; }
        public string UrlProcessamento { get; set; }
    }
}
