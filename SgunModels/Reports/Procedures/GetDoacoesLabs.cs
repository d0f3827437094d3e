/*
 * Holds one report row of donation data, with each property labelled in Portuguese by its
 * Description attribute.
 */
using System;
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetDoacoesLabs
    {
        [Description("CNPJ")]
        public string Cnpj { get; set; }

        [Description("Contato")]
        public string Contato { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Telefone")]
        public string Telefone { get; set; }

        /// <summary>
        /// A nullable decimal: null when the row has no amount, which is distinct from zero.
        /// </summary>
        [Description("Valor da Doação")]
        public decimal? ValorDoacao { get; set; }

        [Description("Status")]
        public string Status { get; set; }

        [Description("Data de Cadastro")]
        public DateTime? DataCadastro { get; set; }
    }
}
