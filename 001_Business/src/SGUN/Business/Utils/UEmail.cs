using System;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace Business.Utils
{
    public static class UEmail
    {
        private static string toDisplay = "";

        private static string subject = HttpUtility.HtmlEncode("< Assunto >");

        public static bool Send(string toMail, string toName, string msg, string sub, bool isHtml = false)
        {
            toDisplay = toName;
            return Send(toMail, msg, sub, isHtml);
        }

        public static bool Send(string toMail, string msg, string sub, bool isHtml = false)
        {
            if (!String.IsNullOrWhiteSpace(sub))
                subject = sub;

            return Send(toMail, msg, isHtml);
        }

        public static bool Send(string toMail, string msg, bool isHtml = false)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(toMail))
                    return false;

                SmtpClient smtpClient = new SmtpClient();
                smtpClient.EnableSsl = true;

                MailAddress mailAddr = String.IsNullOrWhiteSpace(toDisplay) ? new MailAddress(toMail) : new MailAddress(toMail, toDisplay);

                MailMessage mail = new MailMessage()
                {
                    Body = msg,
                    BodyEncoding = Encoding.UTF8,
                    Subject = subject,
                    SubjectEncoding = Encoding.UTF8,
                    IsBodyHtml = isHtml
                };

                mail.To.Add(mailAddr);
                smtpClient.Send(mail);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
