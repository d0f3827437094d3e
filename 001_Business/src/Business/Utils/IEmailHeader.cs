/*
 * Returns an e-mail header string built for the given title.
 */
namespace Business.Utils
{
    public interface IEmailHeader
    {
        string GetEmailHeader(string titulo);
    }
}
