/*
 * Card beneficiary link for one event, with an installment count, an active flag, a decimal amount
 * named ValorBoleto and a creation date.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BeneficiariosCartaoEventoModel
    {
        public int BeneficiarioCartaoId { get; set; }
        public BeneficiarioCartaoModel BeneficiarioCartao { get; set; }
        public int EventoId { get; set; }
        public int Parcelas { get; set; }
        public bool StatusAtivo { get; set; }
        public decimal ValorBoleto { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
