/*
 * Encodes text with Cripto.XoftEncode, using the keyword from the "Keyword" app setting.
 */
namespace Business.Utils
{
    public static class CryptoDataUtil
    {
        public static string Criptografar(string text)
        {
            return Cripto.XoftEncode(text, UAppSettings.GetSetting("Keyword"));
        }
    }
}
