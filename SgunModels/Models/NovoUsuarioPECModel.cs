/*
 * Flat input for a new user with two integer ids, identity data, Crm with CrmUf, an address, a
 * phone split into Ddi, Ddd and Telefone, and institution name, city and state. Everything is text
 * except the two ids and the birth date.
 */
using System;

namespace SgunModels.Models
{
    public class NovoUsuarioPECModel
    {
        public int TipoId { get; set; }
        public int CategoriaUsuarioId { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        /// <summary>
        /// Non-nullable, so a birth date that was never supplied reads DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime DtNascimento { get; set; }
        public string Rg { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Sexo { get; set; }
        public string EstadoCivil { get; set; }
        public string Email { get; set; }
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Pais { get; set; }
        public string Uf { get; set; }
        public string Ddi { get; set; }
        public string Ddd { get; set; }
        public string Telefone { get; set; }
        public string InstituicaoResidencia { get; set; }
        public string InstituicaoCidade { get; set; }
        public string InstituicaoEstado { get; set; }
    }
}
