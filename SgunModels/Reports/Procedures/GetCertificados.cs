/*
 * Row shape for the certificate report, with a Description caption on each property. All six
 * columns are strings, including attendance and printed-certificate status, so these values go
 * through no type conversion.
 */
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetCertificados
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string CPF { get; set; }

        [Description("Email")]
        public string Email { get; set; }

        [Description("Categoria")]
        public string Categoria { get; set; }

        [Description("Presença")]
        public string Presenca { get; set; }

        [Description("Certificado Impresso")]
        public string Certificado { get; set; }
    }
}
