/*
 * A bank boleto that renders HTML and produces one remittance line.
 */
namespace Business.Utils
{
    public interface IBancoBoleto
    {
        string GenerateHtml();

        string CreateLinhaRemessa();
    }
}
