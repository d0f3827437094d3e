/*
 * Holds a notification's code and type as two unvalidated strings.
 */
namespace SgunModels.Models
{
    public class PagSeguroNotificationModel
    {
        public string NotificationCode { get; set; }
        public string NotificationType { get; set; }
    }
}
