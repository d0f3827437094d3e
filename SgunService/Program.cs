// The start: self-hosts SgunServiceBusiness and CaltevoServiceBusiness over HTTP with WCF's WebServiceHost.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Fonts;
using Business;
using WebServiceBusiness;

namespace SgunService
{
    /// <summary>
    /// Every operation shares this one contract: a POST to &lt;base&gt;/{name} binds the last URL
    /// segment to operation and hands over the unparsed request body as a stream.
    /// </summary>
    [ServiceContract]
    public interface IOperationHost
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{operation}")]
        Stream Invoke(string operation, Stream body);
    }

    /// <summary>
    /// PerCall makes WCF build a new host for each request, and Invoke in turn builds a fresh
    /// SgunServiceBusiness, so no service state carries over between calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SgunHost : IOperationHost
    {
        public Stream Invoke(string operation, Stream body)
        {
            return OperationDispatcher.Invoke(new SgunServiceBusiness(), operation, body);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CaltevoHost : IOperationHost
    {
        public Stream Invoke(string operation, Stream body)
        {
            return OperationDispatcher.Invoke(new CaltevoServiceBusiness(), operation, body);
        }
    }

    // Calls the public method named by the URL, its parameters read from the JSON body
    // (one parameter: the body is its value; several: an object by parameter name), and answers its result as JSON.
    public static class OperationDispatcher
    {
        /// <summary>
        /// Units of work are disposed before the result is serialized, so a property getter that
        /// then throws ObjectDisposedException is marked handled and left out of the JSON; any
        /// other serialization error still fails the request.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Error = (sender, e) => e.ErrorContext.Handled = e.ErrorContext.Error.InnerException is ObjectDisposedException };

        /// <summary>
        /// Reads the body as JSON, picks the best-matching public method, builds its arguments,
        /// runs it and answers JSON. The status is 200 on success, 404 for an unknown name, 400
        /// when binding or dispatching fails, and 500 when the method itself throws.
        /// </summary>
        public static Stream Invoke(object service, string operation, Stream body)
        {
            Business.Utils.UError.ClearMessages();
            var response = WebOperationContext.Current.OutgoingResponse;
            response.ContentType = "application/json; charset=utf-8";
            string json;
            using (var reader = new StreamReader(body))
                json = reader.ReadToEnd();
            // An empty or whitespace body gives a null token; malformed JSON throws here, before
            // the try, so it gets none of the JSON error answers below.
            var token = string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json);
            // Only public, non-generic instance methods declared on the service's own class count,
            // matched case-sensitively, so inherited methods cannot be reached by URL.
            var methods = service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == operation && !m.IsGenericMethod).ToList();
            if (methods.Count == 0)
            {
                response.StatusCode = HttpStatusCode.NotFound;
                return Write(JsonConvert.SerializeObject(new { error = "Operação desconhecida: " + operation }));
            }
            // Each overload is scored by Fits; a tie goes to the first in GetMethods order, and a
            // method scoring 0 still runs when nothing scores higher.
            var method = methods.OrderByDescending(m => Fits(m, token)).First();
            var parameters = method.GetParameters();
            try
            {
                var args = parameters.Select(p => Argument(p, token, parameters.Length)).ToArray();
                var result = method.Invoke(service, args);
                var deferred = result as Delegate;
                if (deferred != null && deferred.GetType().IsGenericType && deferred.GetType().GetGenericTypeDefinition() == typeof(Func<,>)
                    && deferred.GetType().GetGenericArguments()[0] == typeof(UnitOfWork))
                {
                    // An operation written as Func<UnitOfWork, T> runs through the service's Execute (access check, unit of work).
                    var execute = service.GetType().GetMethods().Single(m => m.Name == "Execute" && m.IsGenericMethod && m.GetParameters().Length == 3)
                        .MakeGenericMethod(deferred.GetType().GetGenericArguments()[1]);
                    // Execute receives the operation name, the first argument (null when there is
                    // none) and the delegate; if the service has not exactly one generic
                    // three-parameter Execute, Single throws and the call answers 400.
                    result = execute.Invoke(service, new object[] { operation, args.FirstOrDefault(), deferred });
                }
                foreach (var unit in args.OfType<Business.UnitOfWork>())
                    unit.Dispose();
                // A string result is written as its raw text without being quoted again; a null
                // result gives the text null.
                return Write(result as string ?? JsonConvert.SerializeObject(result, Settings));
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                response.StatusCode = e is TargetInvocationException ? HttpStatusCode.InternalServerError : HttpStatusCode.BadRequest;
                return Write(JsonConvert.SerializeObject(new { error = error.GetType().Name + ": " + error.Message }));
            }
        }

        /// <summary>
        /// With two or more parameters, the score is 1000 when the body is an object naming every
        /// required parameter (case-sensitive), else 0. With zero or one parameter, it is 0 unless
        /// a body exists exactly when a parameter does; otherwise it is 1 plus the body fields
        /// matching a property of the parameter type, ignoring case. Example: body
        /// {"id":1,"nome":"a"} scores 3 for Foo(Bar b) where Bar has Id and Nome, 1 for Foo(int id)
        /// and 0 for Foo().
        /// </summary>
        private static int Fits(MethodInfo method, JToken token)
        {
            var parameters = method.GetParameters();
            var names = token is JObject ? ((JObject)token).Properties().Select(p => p.Name).ToList() : null;
            if (parameters.Length > 1)
                return names != null && parameters.All(p => names.Contains(p.Name) || p.IsOptional) ? 1000 : 0;
            if (parameters.Length != (token == null ? 0 : 1))
                return 0;
            // Between overloads of one parameter: the one whose type holds the most of the body's fields.
            return 1 + (names == null ? 0 : names.Count(n => TypeOf(parameters[0]).GetProperties().Any(p => string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase))));
        }

        private static Type TypeOf(ParameterInfo parameter)
        {
            return parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
        }

        /// <summary>
        /// A UnitOfWork parameter always gets a new instance and no body value. Otherwise, a
        /// one-parameter method takes the whole body, and with more parameters each takes the body
        /// field of its exact name. A missing value or JSON null gives an optional parameter's
        /// declared default, else default(T): 0 for int, null for a reference. Example: for
        /// (UnitOfWork u, Filtro f) the count is 2, so f comes from body["f"].
        /// </summary>
        private static object Argument(ParameterInfo parameter, JToken token, int count)
        {
            if (parameter.ParameterType == typeof(Business.UnitOfWork))
                return new Business.UnitOfWork();
            var value = count == 1 ? token : (token as JObject)?[parameter.Name];
            if (value == null || value.Type == JTokenType.Null)
                return parameter.IsOptional ? parameter.DefaultValue : (TypeOf(parameter).IsValueType ? Activator.CreateInstance(TypeOf(parameter)) : null);
            return value.ToObject(TypeOf(parameter));
        }

        private static Stream Write(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }
    }

    // Every request body reaches the operation raw, whatever its Content-Type.
    public class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }

    // PDFsharp finds no font by itself under Mono: every family is drawn with the machine's DejaVu Sans.
    public class SystemFontResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        /// <summary>
        /// faceName is the name chosen in ResolveTypeface, so it maps to DejaVuSans.ttf or
        /// DejaVuSans-Bold.ttf in Folder; a missing file makes File.ReadAllBytes throw.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Folder + faceName + ".ttf");
        }
    }

    public static class Program
    {
        /// <summary>
        /// Folders, the PDF font resolver, the JSON defaults and the culture are set up and the
        /// database initialized before either host opens, so no request arrives first. Returns both
        /// hosts, on one port under /sgun/ and /caltevo/, for the caller to close.
        /// </summary>
        public static WebServiceHost[] Start(int port)
        {
            foreach (var key in new[] { "PathPdf", "PathCredenciais" })
            {
                // A relative folder is created under the application's base directory and an
                // absolute one replaces it in Path.Combine; an empty or missing setting is
                // skipped.
                var folder = ConfigurationManager.AppSettings[key];
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder));
            }
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new SystemFontResolver();
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            // The code formats money and dates with the current culture, written for a Brazilian server: every request thread takes the configured one.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["Culture"]);
            // Runs the Entity Framework initializer at start-up; false skips it if it already ran
            // in this app domain.
            using (var context = new Data.SgunEntities())
                context.Database.Initialize(false);
            return new[] { Open(typeof(SgunHost), port, "sgun"), Open(typeof(CaltevoHost), port, "caltevo") };
        }

        private static WebServiceHost Open(Type service, int port, string path)
        {
            var host = new WebServiceHost(service, new Uri("http://127.0.0.1:" + port + "/" + path + "/"));
            // Raising the size limits to int.MaxValue lets large bodies through; Buffered holds
            // each whole body in memory before Invoke reads it.
            var binding = new WebHttpBinding { ContentTypeMapper = new RawContentTypeMapper(), MaxReceivedMessageSize = int.MaxValue, TransferMode = TransferMode.Buffered };
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            host.AddServiceEndpoint(typeof(IOperationHost), binding, "");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var port = int.Parse(ConfigurationManager.AppSettings["Port"]);
            Start(port);
            Console.WriteLine("SgunService listening on http://127.0.0.1:" + port + "/sgun/ and /caltevo/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
