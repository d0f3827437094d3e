/*
 * Sends one HTTP request through a WebClient that is created and disposed per call, and
 * deserializes the JSON reply into T with Newtonsoft.Json. The caller supplies the Content-Type
 * and an optional Referer.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SgunModels
{
    public static class ConsumeService
    {
        public static T Request<T>(string url, object body, string contentType, string referer)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (!string.IsNullOrEmpty(referer))
                {
                    client.Headers[HttpRequestHeader.Referer] = referer;
                }

                // A null body issues a GET with DownloadString. Any other body is JSON-serialized
                // and sent with UploadString, which defaults to POST.
                var response = body == null ? client.DownloadString(url) : client.UploadString(url, JsonConvert.SerializeObject(body));
                return JsonConvert.DeserializeObject<T>(response);
            }
        }
    }
}
