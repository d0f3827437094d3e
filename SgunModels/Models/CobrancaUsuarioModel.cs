/*
 * Per-user charge view: charge and user ids, login and name, description, gross, paid and credit
 * amounts, a credit-available flag, and the status as EnumGlobalModel.StatusCobranca.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CobrancaUsuarioModel
    {
        public int CobrancaId { get; set; }
        public int UserId { get; set; }
        public string LoginUsuario { get; set; }
        public string NomeUsuario { get; set; }
        public string Descricao { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorCredito { get; set; }
        public bool CreditoDisponivel { get; set; }
        public EnumGlobalModel.StatusCobranca StatusCobranca { get; set; }
    }
}
