/*
 * Returns an e-mail footer as a single string.
 */
namespace Business.Utils
{
    public interface IEmailFooter
    {
        string GetEmailFooter();
    }
}
