/*
 * Carries one userCookie string, named in lower camel case, unlike the other models.
 */
namespace SgunModels.Models
{
    public class NotificacaoFiltroModel
    {
        public string userCookie { get; set; }
    }
}
