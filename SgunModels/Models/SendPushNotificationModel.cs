/*
 * Push notification addressed by a user's Guid string, with text, action, title, buttons, icon and
 * sound as strings and an integer badge count.
 */
namespace SgunModels.Models
{
    public class SendPushNotificationModel
    {
        public string UsuarioSgunGuid { get; set; }
        public string Text { get; set; }
        public string Action { get; set; }
        public string Titulo { get; set; }
        public string Botoes { get; set; }
        public string Icon { get; set; }
        public int Badge { get; set; }
        public string Sound { get; set; }
    }
}
