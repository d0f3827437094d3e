/*
 * Display row for a user list; Inativo and Pendente are strings rather than bools, so their
 * wording is chosen by the code that fills them.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListaUsuarioModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Rg { get; set; }
        public string Sexo { get; set; }
        /// <summary>
        /// Nullable, so an unknown birth date stays null instead of reading DateTime.MinValue.
        /// </summary>
        public DateTime? DataNascimento { get; set; }
        public bool Atualizado { get; set; }
        public string CategoriaAssociacao { get; set; }
        public string TipoAssociacao { get; set; }
        public string Inativo { get; set; }
        public string Pendente { get; set; }
    }
}
