using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BoletoModel
    {
        public CedenteBoletoModel CedenteBoleto { get; set; }
        public int BeneficiarioBoletoId { get; set; }
    }
}
