/*
 * Holds one report row of people's identity and membership data, with each property labelled in
 * Portuguese by its Description attribute; all six are strings.
 */
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetNaoInscritos
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string CPF { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Associado")]
        public string Associado { get; set; }

        [Description("Categoria")]
        public string Categoria { get; set; }

        [Description("Regional")]
        public string Regional { get; set; }
    }
}
