/*
 * Checks the JSON envelope UMessage builds: errors queued in UError become a Fault reply listing
 * each message in order, and a success reply carries the given object as its body.
 */
using Business.Utils;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        [Fact]
        public void SendErrorsCarriesEveryMessageAsFault()
        {
            // UError keeps its messages statically, so they are cleared before the test and again
            // after it.
            UError.ClearMessages();
            UError.AddMessage("Nome é obrigatório");
            UError.AddMessage("CPF inválido");

            var msg = JObject.Parse(UMessage.SendErrors())["msg"];

            Assert.Equal((int)UMessageType.Fault, (int)msg["type"]);
            Assert.Equal(new[] { "Nome é obrigatório", "CPF inválido" }, msg["body"] as JArray is JArray body ? body.Select(x => (string)x["Msg"]).ToArray() : null);
            UError.ClearMessages();
            Assert.False(UError.HasErrors());
        }

        [Fact]
        public void SendSuccessWrapsTheBody()
        {
            var msg = JObject.Parse(UMessage.SendSuccess(new { Id = 7 }))["msg"];

            Assert.Equal((int)UMessageType.Success, (int)msg["type"]);
            Assert.Equal(7, (int)msg["body"]["Id"]);
        }
    }
}
