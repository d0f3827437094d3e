/*
 * Mobile platforms numbered from 1, passed to UMobile.SendPushNotification.
 */
namespace Data.Entities
{
    public enum DeviceOperatingSystem
    {
        Android = 1,
        IOS = 2
    }
}
