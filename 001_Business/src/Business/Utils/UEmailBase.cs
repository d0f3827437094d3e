/*
 * Base class for HTML e-mails. A subclass fills Para, Titulo and Texto, then calls Enviar. Enviar
 * places Texto between the injected header, which receives the title, and the footer, then sends
 * the message through an SmtpClient built with no arguments. It reports the outcome as a bool.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace Business.Utils
{
    public abstract class UEmailBase
    {
        private readonly IEmailHeader header;
        private readonly IEmailFooter footer;

        protected UEmailBase(IEmailHeader pHeader, IEmailFooter pFooter)
        {
            header = pHeader;
            footer = pFooter;
        }

        public string Para { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }

        protected bool Enviar(bool registrarErro)
        {
            try
            {
                MailMessage mail = new MailMessage()
                {
                    Subject = Titulo,
                    SubjectEncoding = Encoding.UTF8,
                    Body = header.GetEmailHeader(Titulo) + Texto + footer.GetEmailFooter(),
                    BodyEncoding = Encoding.UTF8,
                    IsBodyHtml = true
                };

                Para.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList().ForEach(x => mail.To.Add(x));

                using (SmtpClient smtpClient = new SmtpClient())
                {
                    smtpClient.Send(mail);
                }

                return true;
            }
            catch (Exception)
            {
                // Every failure returns false, whether it comes from a bad address or from the
                // SMTP send; a generic message goes to UError only when registrarErro is true.
                if (registrarErro)
                    UError.AddMessage("Não foi possível enviar o e-mail.");

                return false;
            }
        }
    }
}
