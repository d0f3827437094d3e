/*
 * PagamentoModel subtype that adds card holder data and a card beneficiary, by id and by object.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CartaoModel : PagamentoModel
    {
        public CedenteCartaoModel CedenteCartao { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public BeneficiarioCartaoModel BeneficiarioCartao { get; set; }
    }
}
