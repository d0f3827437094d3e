/*
 * Update request for an event registration. It combines the registration, event and user ids with
 * special needs and coupon, plus the payment details: boleto and card beneficiary ids, installment
 * count, payment option, charge token, hash and card holder data.
 */
using CaltevoModels.Models;
using Data.Entities.Financeiro;

namespace SgunModels.Models
{
    public class UpdateInscricaoModel
    {
        public int InscricaoId { get; set; }
        public int EventoId { get; set; }
        public int UsuarioId { get; set; }
        public string NecessidadeEspecial { get; set; }
        public string Cupom { get; set; }
        public int BeneficiarioBoletoEventoId { get; set; }
        public int BeneficiarioCartaoEventoId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public int QuantidadeParcelas { get; set; }
        /// <summary>
        /// This is the entity enum from Data.Entities.Financeiro, not EnumGlobalModel.
        /// </summary>
        public OpcaoPagamento FormaPagamento { get; set; }
        public string TokenCobranca { get; set; }
        public string HashPagSeguro { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
    }
}
