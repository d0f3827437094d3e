/*
 * Validates CPF and e-mail strings. Null or blank input returns false before any parsing.
 */
using System.Net.Mail;

namespace Business.Utils
{
    public static class ValidateUtils
    {
        public static bool ValidCPF(string cpf)
        {
            return !string.IsNullOrWhiteSpace(cpf) && Util.ValidaCpf(cpf);
        }

        public static bool ValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                return new MailAddress(email).Address == email.Trim();
            }
            catch (System.FormatException)
            {
                return false;
            }
        }
    }
}
