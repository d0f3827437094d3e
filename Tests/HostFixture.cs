/*
 * Starts the service on a free loopback port, shared by every test class in the Host collection.
 * It makes sure one client application with fixed credentials is stored and allowed every
 * operation. Tests get helpers that post JSON with those credentials and unwrap the answer. The
 * assembly attribute turns off parallel runs, so tests sharing this host and its database never
 * run at once. Dispose closes each host the service start returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using System.Text;
using Business;
using Data.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The SgunService host started in-process on a free port, with one client application allowed to call every operation.
    public class HostFixture : IDisposable
    {
        public const string Token = "33333333-3333-3333-3333-333333333333";
        public const string Secret = "44444444-4444-4444-4444-444444444444";
        public const string Referer = "http://tests.local";

        private readonly WebServiceHost[] hosts;
        public readonly int Port;

        public HostFixture()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            hosts = SgunService.Program.Start(Port);
            using (var unit = new UnitOfWork())
            {
                var repAplicacao = unit.GetRepAplicacao();
                // The application is added only when none has this Url, so a database that already
                // holds it is left as it is.
                if (!repAplicacao.Where(x => x.Url == Referer).Any())
                {
                    var app = new Aplicacao { Nome = "Tests", Url = Referer, TestUrl = Referer, Token = new Guid(Token), SecretToken = new Guid(Secret) };
                    foreach (var service in new[] { typeof(WebServiceBusiness.SgunServiceBusiness), typeof(WebServiceBusiness.CaltevoServiceBusiness) })
                    {
                        var name = service == typeof(WebServiceBusiness.SgunServiceBusiness) ? "SgunService" : "CaltevoService";
                        // Only methods declared by each business class, not inherited ones, become
                        // allowed operations. Distinct keeps one entry per overloaded name.
                        foreach (var method in service.GetMethods().Where(m => m.DeclaringType == service).Select(m => m.Name).Distinct())
                            app.Servicos.Add(new AplicacaoServico { Servico = name, Metodo = method });
                    }
                    repAplicacao.Add(app);
                    repAplicacao.SaveChanges();
                    // UError gathers errors from the save, and the failure message joins them with
                    // a semicolon.
                    Assert.False(Business.Utils.UError.HasErrors(), Business.Utils.UError.GetErrors("; "));
                }
            }
        }

        // An Itaú bank-slip payee (carteira 109) saved for a test; its id.
        public static int NewBeneficiarioBoleto()
        {
            using (var unit = new UnitOfWork())
            {
                var beneficiario = unit.GetContext().Set<Data.Entities.Global.BeneficiarioBoleto>().Add(new Data.Entities.Global.BeneficiarioBoleto { CodigoBanco = "341", Agencia = "1234", ContaCorrente = "12345", Carteira = 109, NomeTitular = "SGUN" });
                // SaveChanges fills the Id returned below.
                unit.GetContext().SaveChanges();
                return beneficiario.Id;
            }
        }

        // POSTs a JSON body to /sgun/<operation> or /caltevo/<operation>; returns the status and the answer.
        public Tuple<HttpStatusCode, string> Post(string path, object body, bool credentials = true)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            if (credentials)
            {
                request.Referer = Referer + "/";
                // The Basic credentials are the token and secret joined by a colon and Base64
                // encoded. With credentials false, neither this header nor the Referer is sent.
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Token + ":" + Secret));
            }
            // A null body is sent as an empty request body.
            var bytes = Encoding.UTF8.GetBytes(body == null ? "" : JsonConvert.SerializeObject(body));
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    return Tuple.Create(response.StatusCode, reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // Error statuses arrive as a WebException. When it carries a response, its status
                // and body are returned like a success; failures with no response propagate.
                var response = (HttpWebResponse)e.Response;
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    return Tuple.Create(response.StatusCode, reader.ReadToEnd());
            }
        }

        // The "msg" of a UMessage answer.
        public JToken Msg(string path, object body)
        {
            var answer = Post(path, body);
            // A non-200 answer fails the test, with the path and body in the message.
            Assert.True(answer.Item1 == HttpStatusCode.OK, path + " answered " + answer.Item1 + ": " + answer.Item2);
            return JObject.Parse(answer.Item2)["msg"];
        }

        public void Dispose()
        {
            foreach (var host in hosts)
                host.Close();
        }
    }

    /// <summary>
    /// Binds the Host collection to one shared HostFixture instance.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
