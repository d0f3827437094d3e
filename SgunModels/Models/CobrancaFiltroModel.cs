/*
 * Charge search filter holding ids, regional, user login, association type, category, status,
 * coupon code, description, application id and token. It also has three date ranges, a payment
 * option, and boleto agency/account and card affiliation numbers.
 */
using System;

namespace SgunModels.Models
{
    public class CobrancaFiltroModel
    {
        public int CobrancaId { get; set; }
        public int UsuarioCobrancaId { get; set; }
        public int Regional { get; set; }
        public string LoginUsuario { get; set; }
        /// <summary>
        /// TipoAssociacao, StatusCobranca and OpcaoPagamento are ints here, unlike the string
        /// fields of the same names in BuscaAvancadaCobrancaFiltroModel.
        /// </summary>
        public int TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public int StatusCobranca { get; set; }
        public string CodigoIdentificadorCupom { get; set; }
        public string DescricaoCobranca { get; set; }
        public int AplicacaoId { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// The six range bounds are non-nullable DateTime, so any bound left unset holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DataCadastroInicial { get; set; }
        public DateTime DataCadastroFinal { get; set; }
        public DateTime DataPagamentoInicial { get; set; }
        public DateTime DataPagamentoFinal { get; set; }
        public DateTime DataVencimentoInicial { get; set; }
        public DateTime DataVencimentoFinal { get; set; }
        public int OpcaoPagamento { get; set; }
        public string AgenciaBeneficiarioBoleto { get; set; }
        public string ContaCorrenteBeneficiarioBoleto { get; set; }
        public int NumeroAfiliacaoBeneficiarioCartao { get; set; }
    }
}
