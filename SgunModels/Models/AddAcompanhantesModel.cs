/*
 * Request that attaches a list of AcompanhanteModel entries to one registration. It carries boleto
 * and card beneficiary ids, card data and a PagSeguro hash.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AddAcompanhantesModel
    {
        public int InscricaoId { get; set; }
        public List<AcompanhanteModel> Acompanhantes { get; set; }
        public int BeneficiarioBoletoEventoId { get; set; }
        public int BeneficiarioCartaoEventoId { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
        public string HashPagseguro { get; set; }
    }
}
