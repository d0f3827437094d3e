/*
 * User record that bundles scalar profile fields, a birth date and an inclusion date, and admin
 * and newsletter flags. It also carries lists of addresses, emails, phones and formations, plus
 * one associated and one non-associated relation object. Its nested types come from
 * SgunModels.Models.
 */
using System;
using System.Collections.Generic;
using SgunModels.Models;

namespace CaltevoModels.Models
{
    public class UsuarioExcelModel
    {
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Rg { get; set; }
        public DateTime DataNascimento { get; set; }
        public string Sexo { get; set; }
        public bool NewsLetter { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Tego { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime DataInclusao { get; set; }
        /// <summary>
        /// None of the four lists has an initializer, so each stays null until assigned.
        /// </summary>
        public List<EnderecoModel> Enderecos { get; set; }
        public List<EmailModel> Emails { get; set; }
        public List<TelefoneModel> Telefones { get; set; }
        public List<FormacaoModel> Formacoes { get; set; }
        public RelUsuarioAssociadoModel RelUsuarioAssociado { get; set; }
        public RelNaoAssociadoModel RelNaoAssociado { get; set; }
    }
}
