/*
 * Exercises the running host over HTTP through the shared HostFixture, which xUnit hands to each
 * class in the "Host" collection. One test saves a regional with a message call and finds it in
 * the paged listing. The other shows that a call made without credentials is answered 401.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class HostTests
    {
        private readonly HostFixture host;

        public HostTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void RegisteredApplicationSavesAndReadsBackThroughHttp()
        {
            var saved = host.Msg("caltevo/SaveRegional", new { Descricao = "Regional Norte" });
            Assert.Equal(0, (int)saved["type"]);
            // The save answer's body is an array, and its second item is the new row's id.
            var id = (int)saved["body"][1];

            var answer = host.Post("caltevo/GetAllRegional", new { RowStart = 0 });
            Assert.Equal(HttpStatusCode.OK, answer.Item1);
            Assert.Contains(JObject.Parse(answer.Item2)["List"], r => (int)r["Id"] == id && (string)r["Descricao"] == "Regional Norte");
        }

        [Fact]
        public void CallWithoutCredentialsIsRefused()
        {
            var answer = host.Post("caltevo/SaveRegional", new { Descricao = "Sem acesso" }, credentials: false);

            Assert.Equal(HttpStatusCode.Unauthorized, answer.Item1);
        }
    }
}
