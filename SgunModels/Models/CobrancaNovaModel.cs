/*
 * New-charge request with the user id, an address-update flag, and boleto and card beneficiary ids
 * with their cedent data. It also carries tokens, description, coupon code, the three amounts and
 * the charged user.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CobrancaNovaModel
    {
        public int UsuarioId { get; set; }
        public bool AtualizaEnderecoUsuario { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public CedenteBoletoModel CedenteBoleto { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
        /// <summary>
        /// Token and TokenCobranca are two separate strings, set independently.
        /// </summary>
        public string Token { get; set; }
        public string DescricaoCobranca { get; set; }
        public string CodigoIdentificadorCupomDesconto { get; set; }
        public string TokenCobranca { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorLiquido { get; set; }
        public UsuarioCobrancaModel UsuarioCobranca { get; set; }
    }
}
