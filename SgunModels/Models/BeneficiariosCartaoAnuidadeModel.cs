/*
 * Link row between an annuity and a card beneficiary, holding the beneficiary by id and by object,
 * an active flag and a creation date.
 */
using System;

namespace SgunModels.Models
{
    public class BeneficiariosCartaoAnuidadeModel
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public BeneficiarioCartaoModel BeneficiarioCartao { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
