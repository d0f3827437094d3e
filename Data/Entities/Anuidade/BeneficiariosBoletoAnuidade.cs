/*
 * Links a boleto beneficiary to an Anuidade, with an active flag and a creation date. The Anuidade
 * navigation is skipped during data-contract serialization, so it does not lead back to the list
 * that holds this row.
 */
using System;
using System.Runtime.Serialization;
using Data.Entities.Global;

namespace Data.Entities.Anuidade
{
    public class BeneficiariosBoletoAnuidade
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        [IgnoreDataMember]
        public virtual Anuidade Anuidade { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public virtual BeneficiarioBoleto BeneficiarioBoleto { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
