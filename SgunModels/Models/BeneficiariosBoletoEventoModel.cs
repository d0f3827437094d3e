/*
 * Boleto beneficiary settings for an event: the beneficiary by object and by id, an integer
 * discount, a boleto amount, active and manual electronic boleto flags, and a string wallet.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class BeneficiariosBoletoEventoModel
    {
        public BeneficiarioBoletoModel Beneficiario { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public int Desconto { get; set; }
        public decimal ValorBoleto { get; set; }
        public bool StatusAtivo { get; set; }
        public bool IsBoletoEletronicoManual { get; set; }
        public string Carteira { get; set; }
    }
}
