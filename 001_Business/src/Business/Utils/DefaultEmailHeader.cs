/*
 * Email header that adds nothing: the title is ignored and an empty string returned.
 */
namespace Business.Utils
{
    public class DefaultEmailHeader : IEmailHeader
    {
        public string GetEmailHeader(string titulo)
        {
            return string.Empty;
        }
    }
}
