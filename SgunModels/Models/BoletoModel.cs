/*
 * PagamentoModel subtype that adds boleto cedent data and a boleto beneficiary, by id and by
 * object.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BoletoModel : PagamentoModel
    {
        public CedenteBoletoModel CedenteBoleto { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public BeneficiarioBoletoModel BeneficiarioBoleto { get; set; }
    }
}
