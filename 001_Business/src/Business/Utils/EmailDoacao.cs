/*
 * Sends donation confirmation e-mails to one address fixed at construction. Each notification sets
 * recipient, subject and body on the UEmailBase members and wraps its instruction paragraph in the
 * shared template from TextoDoacao. A false result from Enviar becomes an
 * InvalidOperationException. Header and footer are the empty defaults.
 */
using System;
using System.Net;
using System.Text;

namespace Business.Utils
{
    public class EmailDoacao : UEmailBase
    {
        private string email;

        public EmailDoacao(string pEmail)
            : base(new DefaultEmailHeader(), new DefaultEmailFooter())
        {
            // A null, empty or whitespace address is rejected here, so no send is attempted
            // without a recipient.
            if (string.IsNullOrWhiteSpace(pEmail))
                throw new ArgumentNullException("pEmail");
            this.email = pEmail;
        }

        public void EnviarNotificaoEntregarNaRegional(string regional)
        {
            Para = email;
            Titulo = "[GARNEZO] - Doação registrada";
            // The regional name is HTML-encoded before it goes into the markup, so characters such
            // as < or & show as text.
            Texto = TextoDoacao(string.Format("<p>Sua doação deverá ser entregue na regional <b>{0}</b>.</p>", WebUtility.HtmlEncode(regional)));
            if (!Enviar(false)) throw new InvalidOperationException("Não foi possível enviar o e-mail.");
        }

        public void EnviarNotificaoRetirarNoLocal()
        {
            Para = email;
            Titulo = "[GARNEZO] - Doação registrada";
            Texto = TextoDoacao("<p>Sua doação será retirada no local informado no cadastro.</p>");
            if (!Enviar(false)) throw new InvalidOperationException("Não foi possível enviar o e-mail.");
        }

        public void EnviarNotificaoLaboratorios(string urlBoleto)
        {
            Para = email;
            Titulo = "[GARNEZO] - Doação registrada";
            // The encoded URL fills both the href and the visible link text, since {0} appears
            // twice.
            Texto = TextoDoacao(string.Format("<p>Para concluir a doação, emita o boleto pelo link: <a href=\"{0}\">{0}</a></p>", WebUtility.HtmlEncode(urlBoleto)));
            if (!Enviar(false)) throw new InvalidOperationException("Não foi possível enviar o e-mail.");
        }

        private string TextoDoacao(string instrucao)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head>");
            sb.Append("<style>p {font-size: 13px} a {color:#B80000} .rodape{font-size:13px; margin-top:8px}</style>");
            sb.Append("</head><body>");
            sb.Append("<p>Olá!</p>");
            sb.Append("<p>Recebemos o cadastro da sua doação. Obrigado!</p>");
            // The instruction is inserted as given, so callers pass ready markup with any user
            // text already encoded.
            sb.Append(instrucao);
            sb.Append("<p><b>Obs: Este é um e-mail automático disparado pelo sistema. Favor não respondê-lo, pois esta conta não é monitorada.</b></p>");
            sb.Append("<p class=\"rodape\">Atenciosamente,<br />SGUn - GARNEZO</p>");
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
