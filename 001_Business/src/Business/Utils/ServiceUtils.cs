/*
 * Helpers for WCF REST requests and for object conversion. GetUrlReferer and the credential
 * methods read headers from WebOperationContext.Current. GetDecodedCredentialsForHeader calls
 * GetEncodedCredentialsFromHeader, which finds the scheme in the Authorization header, then
 * base64-decodes the rest and splits it. The ConvertChilds overloads copy or reshape objects by a
 * Json.NET round trip. The UnitOfWork overload can pass property names to
 * ShouldSerializeContractResolver, which drops them from the JSON before it is read back as T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Net;

namespace Business.Utils
{
    public class ServiceUtils
    {
        public static string GetUrlReferer()
        {
            // Outside a WCF web operation there are no headers to read, so null is returned.
            if (WebOperationContext.Current == null)
                return null;

            // A MobileReferer header wins over Referer; with neither present, the empty string
            // leads to a null result below.
            string url = WebOperationContext.Current.IncomingRequest.Headers["MobileReferer"] ??
                         WebOperationContext.Current.IncomingRequest.Headers["Referer"] ?? "";

            url = url.ToLower();

            if (url != "")
            {
                var preUrl = url.Remove(url.IndexOf("//") + 2);
                url = preUrl + url.Replace(preUrl, "").Split('/')[0].Split('?')[0];
            }
            else
                url = null;

            return url;
        }

        /// <summary>
        /// Returns the decoded user:password text split on ':', or null when the header lacks the
        /// scheme, has nothing after it, or the rest is not valid base64. A colon inside the
        /// password yields more than two elements.
        /// </summary>
        public static String[] GetDecodedCredentialsForHeader(string basicAuth)
        {
            var credentials = GetEncodedCredentialsFromHeader(basicAuth);

            if (!string.IsNullOrEmpty(credentials))
            {
                byte[] decodedCredentials = null;

                try
                {
                    decodedCredentials = Convert.FromBase64String(credentials);

                }
                catch (FormatException)
                {
                    return null;
                }

                // Decoded as ASCII, so non-ASCII bytes in the credentials come out as '?'.
                return Encoding.ASCII.GetString(decodedCredentials).Split(':');
            }

            return null;
        }

        /// <summary>
        /// Finds basicAuth anywhere in the Authorization header, ignoring case, and returns
        /// everything after it and one separating character. For Basic dXNlcjpwdw== the index 0
        /// plus 5 plus 1 gives 6, so dXNlcjpwdw== is returned. It needs WebOperationContext.Current
        /// to be set.
        /// </summary>
        private static string GetEncodedCredentialsFromHeader(string basicAuth)
        {
            var authorization = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization];

            if (authorization != null)
            {
                var indexAuth = authorization.IndexOf(basicAuth, StringComparison.OrdinalIgnoreCase);

                if (indexAuth != -1)
                {
                    indexAuth += basicAuth.Length + 1; //Adiciona o basicAuth mais um espaco

                    // At least two characters must follow the scheme and its space; otherwise the
                    // header counts as having no credentials.
                    if (indexAuth < (authorization.Length - 1))
                        return authorization.Substring(indexAuth, (authorization.Length - indexAuth));

                    return null;
                }

                return null;
            }

            return null;
        }

        #region ConverterObjetos

        /// <summary>
        /// Deep copy by JSON round trip: obj's serializable members are written and read back as T,
        /// so T only needs matching member names. With missIgnore, looping references are skipped
        /// instead of Json.NET throwing on a self-referencing loop.
        /// </summary>
        public static T ConvertChilds<T>(object obj, bool missIgnore = false)
        {
            var strObj = missIgnore ? JsonConvert.SerializeObject(obj, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            }) : JsonConvert.SerializeObject(obj);

            return JsonConvert.DeserializeObject<T>(strObj);
        }

        public static T ConvertChilds<T>(object obj, UnitOfWork unit, bool missIgnore = false, params string[] properties)
        {
            // Lazy loading is turned off so that serializing navigation properties does not query
            // the database for relations not yet loaded. Both flags are set back to true
            // afterwards, whatever they were before.
            unit.GetContext().Configuration.LazyLoadingEnabled = false;
            unit.GetContext().Configuration.AutoDetectChangesEnabled = false;

            var jSettings = new JsonSerializerSettings();

            if (missIgnore)
                jSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            // Entries are either Prop, which hides that name on any type, or Type.Prop, which
            // hides it only where the declaring type's base type is named Type.
            if (properties.Length > 0)
                jSettings.ContractResolver = new ShouldSerializeContractResolver<T>(properties);

            string objString = JsonConvert.SerializeObject(obj, jSettings);

            unit.GetContext().Configuration.LazyLoadingEnabled = true;
            unit.GetContext().Configuration.AutoDetectChangesEnabled = true;

            return JsonConvert.DeserializeObject<T>(objString);
        }

        public static T ConvertChilds<T>(object obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }
        #endregion
    }

    public class ShouldSerializeContractResolver<T> : DefaultContractResolver
    {
        /// <summary>
        /// Built with no names, so it hides nothing and behaves like DefaultContractResolver.
        /// </summary>
        public static readonly ShouldSerializeContractResolver<T> Instance = new ShouldSerializeContractResolver<T>();

        private List<string[]> ignoreProperties;

        public ShouldSerializeContractResolver(params string[] properties)
        {
            // Each entry becomes a pair: Pessoa.Email gives [Pessoa, Email] and Email gives ["",
            // Email]. Only the first two dot segments are kept, so a.b.c acts as a.b.
            ignoreProperties = properties.Select(p => p.Contains('.') ? new[] { p.Split('.')[0], p.Split('.')[1] } : new[] { "", p }).ToList();
        }

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // A match needs the same property name and either no type prefix or a prefix equal to
            // the declaring type's base type name. The property stays in the contract, but its
            // ShouldSerialize always returns false.
            if (ignoreProperties.Any(p => p[1] == property.PropertyName && (p[0] == "" || (property.DeclaringType != null && property.DeclaringType.BaseType != null && p[0] == property.DeclaringType.BaseType.Name))))
            {
                property.ShouldSerialize = instance => false;
            }
            return property;
        }
    }
}
