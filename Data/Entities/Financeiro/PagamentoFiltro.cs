/*
 * Search criteria for payments over transaction and payment date ranges, payment option, charge
 * description and origin, association type and category, user login, and boleto account or card
 * affiliation number.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class PagamentoFiltro
    {
        /// <summary>
        /// None of these fields is nullable: unset ints read 0 and unset dates DateTime.MinValue.
        /// </summary>
        public int CobrancaId { get; set; }
        public DateTime DataTransacaoInicio { get; set; }
        public DateTime DataTransacaoFinal { get; set; }
        public DateTime DataPagamentoInicial { get; set; }
        public DateTime DataPagamentoFinal { get; set; }
        public OpcaoPagamento OpcaoPagamento { get; set; }
        public string DescricaoCobranca { get; set; }
        public string OrigemCobranca { get; set; }
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public string LoginUsuario { get; set; }
        public string AgenciaBeneficiarioBoleto { get; set; }
        public string ContaCorrenteBeneficiarioBoleto { get; set; }
        public int NumeroAfiliacaoBeneficiarioCartao { get; set; }
    }
}
