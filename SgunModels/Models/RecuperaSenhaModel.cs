/*
 * Holds a login and a password-recovery URL string, both unvalidated.
 */
namespace SgunModels.Models
{
    public class RecuperaSenhaModel
    {
        public string Login { get; set; }
        public string UrlRecuperaSenha { get; set; }
    }
}
