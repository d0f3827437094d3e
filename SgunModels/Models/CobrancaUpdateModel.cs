/*
 * Wraps a CobrancaModel with new boleto and card cedent data and the matching beneficiary ids.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CobrancaUpdateModel
    {
        public CobrancaModel Cobranca { get; set; }
        public CedenteBoletoModel CedenteBoleto { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
        public int BeneficiarioCartaoId { get; set; }
    }
}
