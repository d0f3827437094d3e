/*
 * Links a card beneficiary to an Anuidade by id, with an active flag and a date. Unlike the boleto
 * link, it has no Anuidade navigation.
 */
using System;
using Data.Entities.Global;

namespace Data.Entities.Anuidade
{
    public class BeneficiariosCartaoAnuidade
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public virtual BeneficiarioCartao BeneficiarioCartao { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
