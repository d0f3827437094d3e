/*
 * Holds one list of boleto beneficiaries and one list of card beneficiaries.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BeneficiariosAnuidadeModel
    {
        public List<BeneficiarioBoletoModel> BeneficiariosBoleto { get; set; }
        public List<BeneficiarioCartaoModel> BeneficiariosCartao { get; set; }
    }
}
