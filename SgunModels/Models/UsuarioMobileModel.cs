/*
 * Mobile settings for a user: calendar permission, an optional lesson notification value, the
 * device token and an integer operating-system code.
 */
namespace SgunModels.Models
{
    public class UsuarioMobileModel
    {
        public int UsuarioId { get; set; }
        public bool PermitirCalendario { get; set; }
        public int? NotificacaoAula { get; set; }
        public string DeviceToken { get; set; }
        public int SistemaOperacional { get; set; }
    }
}
