/*
 * Sends an email to a single recipient and reports success as a bool. Every Send overload funnels
 * into SendMail, which fills in the placeholder subject when none is given and an empty display
 * name when none is passed. SendMail uses SmtpClient's default configuration, forces SSL, and
 * turns any exception, including a malformed address, into false.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace Business.Utils
{
    public static class UEmail
    {
        /// <summary>
        /// An empty display name makes SendMail build the address without one.
        /// </summary>
        private static string toDisplay = "";

        /// <summary>
        /// Placeholder subject, HTML-encoded once when the class loads; used whenever sub is blank
        /// or not passed.
        /// </summary>
        private static string subject = HttpUtility.HtmlEncode("< Assunto >");

        public static bool Send(string toMail, string toName, string msg, string sub, bool isHtml = false)
        {
            return SendMail(toMail, toName, msg, String.IsNullOrWhiteSpace(sub) ? subject : sub, isHtml);
        }

        public static bool Send(string toMail, string msg, string sub, bool isHtml = false)
        {
            string mailSubject = subject;
            if (!String.IsNullOrWhiteSpace(sub))
                mailSubject = sub;

            return SendMail(toMail, toDisplay, msg, mailSubject, isHtml);
        }

        public static bool Send(string toMail, string msg, bool isHtml = false)
        {
            return SendMail(toMail, toDisplay, msg, subject, isHtml);
        }

        private static bool SendMail(string toMail, string displayName, string msg, string mailSubject, bool isHtml)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(toMail))
                    return false;

                // With no arguments, SmtpClient takes host, port and credentials from the
                // application configuration's mail settings.
                SmtpClient smtpClient = new SmtpClient();
                smtpClient.EnableSsl = true;

                MailAddress mailAddr = String.IsNullOrWhiteSpace(displayName) ? new MailAddress(toMail) : new MailAddress(toMail, displayName);

                MailMessage mail = new MailMessage()
                {
                    Body = msg,
                    BodyEncoding = Encoding.UTF8,
                    Subject = mailSubject,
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
