/*
 * Bundles the ids of the user, the Anuidade, the application and two beneficiaries with an
 * Atendente name, a hash string and a CedenteCartaoModel. CedenteCartao stays null unless set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class GeraAnuidadeModel
    {
        public int UsuarioId { get; set; }
        public int AnuidadeId { get; set; }
        public int AplicacaoId { get; set; }
        public string Atendente { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public CedenteCartaoModel CedenteCartao { get; set; }
        public string HashPagseguro { get; set; }
        public bool ValidateRequerDocumento { get; set; }
    }
}
