using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CartaoModel
    {
        public CedenteCartaoModel CedenteCartao { get; set; }
        public int BeneficiarioCartaoId { get; set; }
    }
}
