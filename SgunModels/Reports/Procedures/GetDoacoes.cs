/*
 * Holds one report row of donor data; each property's Description attribute gives its Portuguese
 * display label.
 */
using System;
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetDoacoes
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string Cpf { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Tipo de Doação")]
        public string TipoDoacao { get; set; }

        [Description("Regional")]
        public string Regional { get; set; }

        /// <summary>
        /// Nullable, so a row with no date keeps null.
        /// </summary>
        [Description("Data de Cadastro")]
        public DateTime? DataCadastro { get; set; }
    }
}
