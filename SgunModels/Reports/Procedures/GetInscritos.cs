/*
 * Holds one report row of registration data; each property's Description attribute carries its
 * Portuguese label, readable by reflection.
 */
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetInscritos
    {
        [Description("Inscrição")]
        public string Inscricao { get; set; }

        [Description("Nome")]
        public string Nome { get; set; }

        /// <summary>
        /// All eight properties are strings, so values such as CPF or Associado come through as
        /// text and nothing here parses them.
        /// </summary>
        [Description("CPF")]
        public string CPF { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Associado")]
        public string Associado { get; set; }

        [Description("Categoria")]
        public string Categoria { get; set; }

        [Description("Status")]
        public string Status { get; set; }

        [Description("Regional")]
        public string Regional { get; set; }
    }
}
