/*
 * Holds one report row of payment data, with each property labelled in Portuguese by its
 * Description attribute.
 */
using System;
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetRepasse
    {
        [Description("Nome")]
        public string Nome { get; set; }

        /// <summary>
        /// Labelled "CPF" although named LoginUsuario: a reader of the attribute gets the label,
        /// not the name.
        /// </summary>
        [Description("CPF")]
        public string LoginUsuario { get; set; }

        [Description("CRM")]
        public string NumCrm { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Data de Pagamento")]
        public DateTime? DataPagamento { get; set; }

        [Description("Valor do Repasse")]
        public decimal? ValorRepasse { get; set; }

        [Description("Anuidade")]
        public string DescricaoAnuidade { get; set; }
    }
}
