/*
 * Mobile device entry with a device token, an operating system, a calendar permission flag and an
 * optional integer NotificacaoAula.
 */
using Data.Entities.Anuidade;

namespace Data.Entities
{
    public class UsuarioMobile
    {
        public int Id { get; set; }
        public string DeviceToken { get; set; }
        public DeviceOperatingSystem SistemaOperacional { get; set; }
        public bool PermitirCalendario { get; set; }
        public int? NotificacaoAula { get; set; }
    }
}
