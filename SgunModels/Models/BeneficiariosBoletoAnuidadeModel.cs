/*
 * Link row between an annuity and a boleto beneficiary, holding the beneficiary by id and by
 * object, an active flag and a creation date.
 */
using System;

namespace SgunModels.Models
{
    public class BeneficiariosBoletoAnuidadeModel
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public BeneficiarioBoletoModel BeneficiarioBoleto { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
