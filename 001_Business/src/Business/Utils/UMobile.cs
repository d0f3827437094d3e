// Stand-in for the push services (Firebase for Android, APNs for iOS) that SGUN's mobile helper calls: they are other
// organisations' servers, not reached here; the notification is written to the trace and nothing is sent.
using System.Diagnostics;
using Data.Entities;

namespace Business.Utils
{
    public static class UMobile
    {
        public static void SendPushNotification(DeviceOperatingSystem sistemaOperacional, string deviceToken, string text, string action, string titulo, string botoes, string icon, int badge, string sound)
        {
            Trace.TraceInformation("Push ({0}) para {1}: {2} - {3} [{4}]", sistemaOperacional, deviceToken, titulo, text, action);
        }
    }
}
