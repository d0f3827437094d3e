/*
 * Email footer that adds nothing: GetEmailFooter returns an empty string.
 */
namespace Business.Utils
{
    public class DefaultEmailFooter : IEmailFooter
    {
        public string GetEmailFooter()
        {
            return string.Empty;
        }
    }
}
