/*
 * Search criteria for receipts, like PagamentoFiltro but with a single payment date range and an
 * AplicacaoId instead of transaction dates and origin; unset values read 0 or DateTime.MinValue.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class RecebivelFiltro
    {
        public int CobrancaId { get; set; }
        public DateTime DataPagamentoInicio { get; set; }
        public DateTime DataPagamentoFinal { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public string DescricaoCobranca { get; set; }
        public int AplicacaoId { get; set; }
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public string LoginUsuario { get; set; }
        public string AgenciaBeneficiarioBoleto { get; set; }
        public string ContaCorrenteBeneficiarioBoleto { get; set; }
        public int NumeroAfiliacaoBeneficiarioCartao { get; set; }
    }
}
