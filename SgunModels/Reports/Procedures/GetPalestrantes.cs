/*
 * Holds one report row of contact data with a registration reference; each of its five string
 * properties carries a Portuguese Description label.
 */
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetPalestrantes
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string CPF { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Telefone")]
        public string Telefone { get; set; }

        [Description("Inscrição")]
        public string Inscricao { get; set; }
    }
}
