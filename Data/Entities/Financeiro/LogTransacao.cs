/*
 * A log entry attached to a Cobranca by CobrancaId, with a numeric code, time, description,
 * payment option and processing URL.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class LogTransacao
    {
        public int Id { get; set; }
        public int CobrancaId { get; set; }
        public int Codigo { get; set; }
        public DateTime DataCadastro { get; set; }
        public string DescricaoTransacao { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public string UrlProcessamento { get; set; }
    }
}
