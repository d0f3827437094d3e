/*
 * Profile update request for a user: the current Login and a NovoLogin, personal and professional
 * data, admin and inactive flags, secretary contact, deceased state, and the logged-in user making
 * the change. It has no password, collections or social links; phones and social links travel in
 * TelefoneUpdateModel and UpdateSocialModel.
 */
using System;

namespace SgunModels.Models
{
    public class UsuarioUpdateModel
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string NovoLogin { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Rg { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Pis { get; set; }
        public int Categoria { get; set; }
        public int Regional { get; set; }
        public string Tego { get; set; }
        public string EstadoCivil { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Sexo { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsInativo { get; set; }
        public string SecretariaEmail { get; set; }
        public string SecretariaNome { get; set; }
        public bool Falecido { get; set; }
        /// <summary>
        /// This is nullable while Falecido is a plain bool, and nothing here requires one when the
        /// other is set.
        /// </summary>
        public DateTime? DataFalecido { get; set; }
        public int UsuarioLogadoId { get; set; }
    }
}
