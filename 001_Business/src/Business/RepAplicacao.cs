/*
 * Repository for Aplicacao entities. It looks up a registered application by URL and token pair,
 * decides whether that application may call a given service and method, and maintains its list of
 * allowed AplicacaoServico rows. GetAplicacao feeds AllowAccess, which writes a Log row through
 * CreateLog before checking the application's Servicos. Validation uses TNValidate rules whose
 * messages go into UError, and failures are reported by reading UError.HasErrors() or by catching
 * exceptions into UError instead of throwing. AddService(AplicacaoServico) and RemoveService(int)
 * only change the context and never call SaveChanges.
 */
using System;
using System.Collections.Generic;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using System.Linq;
using Newtonsoft.Json;
using TNValidate;
using System.Web.Configuration;

namespace Business
{
    public class RepAplicacao : GenericRepository<Aplicacao>
    {
        public RepAplicacao(SgunEntities context)
            : base(context)
        { }

        /// <summary>
        /// Recupera uma aplicação cadastrada através da url e do token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="secretToken"></param>
        /// <returns></returns>
        public Aplicacao GetAplicacao(string url, string token, string secretToken)
        {
            // Any missing credential returns null without querying. All three values are
            // lowercased so the comparison ignores case: a token sent in upper case still matches,
            // because stored values are lowercased the same way below.
            if (url == null || token == null || secretToken == null) return null;

            url = url.ToLower();
            token = token.ToLower();
            secretToken = secretToken.ToLower();

            // The isProductionWebService app setting picks which columns are matched: Url, Token
            // and SecretToken when true, and TestUrl, TestToken and TestSecretToken otherwise. A
            // missing key gives false through Convert.ToBoolean, so lookups then use the test
            // columns. A value that is not a boolean string throws FormatException.
            if (Convert.ToBoolean(WebConfigurationManager.AppSettings["isProductionWebService"]))
            {
                // The URL filter runs in the query. The token pair is then compared in memory on
                // the materialized list, after calling ToString() on each stored token.
                var apps = Where(x => x.Url.ToLower() == url).ToList();

                if (apps.Any())
                {
                    // SingleOrDefault returns null when no row matches both tokens, and throws if
                    // two applications with this URL share the same pair.
                    return apps.SingleOrDefault(x => x.Token.ToString().ToLower() == token && x.SecretToken.ToString().ToLower() == secretToken);
                }
            }
            else
            {
                var apps = Where(x => x.TestUrl.ToLower() == url).ToList();

                if (apps.Any())
                {
                    return apps.SingleOrDefault(x => x.TestToken.ToString().ToLower() == token && x.TestSecretToken.ToString().ToLower() == secretToken);
                }

            }

            return null;               
        }

        /// <summary>
        /// Loads the application together with its Servicos navigation, or null when the id is
        /// unknown.
        /// </summary>
        public Aplicacao GetAplicacaoWithIncludes(int id)
        {
            return Include("Servicos").FirstOrDefault(x => x.Id == id);
        }

        public Aplicacao GetAplicacaoById(int id)
        {
            return First(x => x.Id == id);
        }

        /// <summary>
        /// Verifica se o serviço/método é um serviço válido para a aplicação
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="secret"></param>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool AllowAccess(string url, string token, string secret, string service, string method, params object[] parameters)
        {
            // A null result from GetAplicacao makes the overload below return false.
            var aplication = GetAplicacao(url, token, secret);

            return AllowAccess(aplication, service, method, parameters);
        }

        /// <summary>
        /// Verifica se o serviço/método é um serviço válido para a aplicação
        /// </summary>
        /// <param name="aplication"></param>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool AllowAccess(Aplicacao aplication, string service, string method, params object[] parameters)
        {
            if (aplication != null)
            {
                // Logging happens before the permission check. Every call by a known application
                // with a non-blank service and method is therefore recorded, whether access is
                // granted or not.
                CreateLog(aplication, service, method, parameters);
                //valida se o serviço e o método estão relacionados a aplicação
                return aplication.Servicos.Any(x => x.Servico == service && x.Metodo == method);
            }

            return false;
        }

        /// <summary>
        /// Cria um regisro para a aplicação com a tabela de serviço/método passado por params
        /// </summary>
        /// <param name="aplication"></param>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public bool AddService(Aplicacao aplication, string service, string method)
        {
            // The pair is compared with exact, case-sensitive string equality. A pair already
            // present is rejected with a UError message and false.
            var hasService = aplication.Servicos.Any(x => x.Servico == service && x.Metodo == method);
            if (!hasService)
            {
                aplication.Servicos.Add(new AplicacaoServico()
                {
                    Aplicacao = aplication,
                    Metodo = method,
                    Servico = service
                });

                // This is the Update overload below with valid true, so the name and URL rules run
                // again. The method still returns true even when those rules add messages to
                // UError.
                Update(aplication);
                SaveChanges();

                return true;
            }

            //caso o serviço já esteja adicionado para a aplicação um erro é retornado
            UError.AddMessage("Servico já está disponivel para a aplicação " + aplication.Nome);

            return false;
        }

        /// <summary>
        /// Remove um serviço para a aplicação
        /// </summary>
        /// <param name="aplication"></param>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public bool RemoveService(Aplicacao aplication, string service, string method)
        {
            // SingleOrDefault throws if the application holds the same service and method twice.
            // AddService refuses such duplicates for rows added through it.
            var serv = aplication.Servicos.SingleOrDefault(x => x.Servico == service && x.Metodo == method);

            //caso o serviço a ser removido não exista um erro é retornado
            if (serv != null)
            {
                // The helper repository is built on the same _context, so its Delete and the
                // SaveChanges below share one context.
                RepAplicacaoServico repAplicacaoServico = new RepAplicacaoServico(_context);

                repAplicacaoServico.Delete(serv);
                // Passing false skips the field rules, so an incomplete name or URL does not block
                // removing a service. Messages already in UError still stop the update.
                Update(aplication, false);
                SaveChanges();

                return true;
            }

            UError.AddMessage("Servico não está disponivel para a aplicação " + aplication.Nome);

            return false;
        }

        /// <summary>
        /// Gera um log o aplicativo
        /// </summary>
        /// <param name="aplication"></param>
        /// <param name="service"></param>
        /// <param name="method"></param>
        /// <param name="parameters"></param>
        public void CreateLog(Aplicacao aplication, string service, string method, params object[] parameters)
        {
            // Nothing is logged for a null application or for a blank service or method.
            if ((aplication != null) && (!String.IsNullOrWhiteSpace(service)) && (!String.IsNullOrWhiteSpace(method)))
            {
                // Parameters are stored as JSON, and a null array is serialized as an empty array.
                // DateTime.Now records local server time.
                var log = new Log()
                {
                    Aplicacao = aplication,
                    Data = DateTime.Now,
                    Servico = service,
                    Metodo = method,
                    Parametros = JsonConvert.SerializeObject((parameters ?? new object[] { }))
                };

                _context.Logs.Add(log);
                // The log is saved at once, so each logged call costs one database write.
                SaveChanges();
            }
        }

        public override void Add(Aplicacao pEntity)
        {
            try
            {
                // Names must be unique by exact match. A duplicate only adds a message, and
                // nothing is added.
                if (!Where(x => x.Nome == pEntity.Nome).Any())
                {
                    if(!IsInvalid(pEntity))
                        base.Add(pEntity);
                }
                else
                    UError.AddMessage("Já existe um aplicação cadastrado com esse nome.");

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; callers learn of failure only through UError.
                UError.AddMessage(ex.Message);
            }


        }

        public void Update(Aplicacao pEntity, bool valid = true)
        {
            try
            {
                // Proceeds only when Validate reports no UError messages and the entity has a
                // positive Id. An unsaved entity with Id 0 is ignored without any message.
                if (!Validate(pEntity, valid) && (pEntity.Id > 0))
                {
                    // The stored row is reloaded, and only Nome, TestUrl and Url are copied from
                    // pEntity. Other properties of pEntity, including its tokens, are not written
                    // by this path.
                    Aplicacao aplicacao = GetAplicacaoWithIncludes(pEntity.Id);

                    aplicacao.Nome = pEntity.Nome;                    
                    aplicacao.TestUrl = pEntity.TestUrl;
                    aplicacao.Url = pEntity.Url;
                    
                    base.Update(aplicacao);
                }

            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public void AddService(AplicacaoServico pEntity)
        {
            try
            {
                // Validate returns true when UError holds messages, so the row is added only when
                // none are recorded. Nothing is saved here.
                if (!Validate(pEntity))
                {
                    _context.AplicacaoServico.Add(pEntity);
                }

            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public void RemoveService(int id)
        {
            // Removes every row with this id from the context without saving. An unknown id
            // removes nothing.
            var lista = _context.AplicacaoServico.Where(p => p.Id == id).ToList();

            foreach (var item in lista)
                _context.AplicacaoServico.Remove(item);
        }

        /// <summary>
        /// Returns true when errors exist. With val false no rules run, so the result reflects only
        /// messages already in UError.
        /// </summary>
        public bool Validate(Aplicacao app, bool val)
        {
            Validator v = new Validator(ValidationLanguageEnum.Portuguese);

            if (val)
            {
                v.That(app.Nome, "Nome").Not().IsEmpty("O nome da aplicação é obrigatório.");

                v.That(app.Url, "Url").Not().IsEmpty("A url da aplicação é obrigatório.")
                    .IsURL("A url deve ser um endereço web válido.");

                v.That(app.TestUrl, "TestUrl").Not().IsEmpty("A url de teste do aplicativo é obrigatória.");
            }

            if (v.HasErrors())
            {
                v.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            // This returns UError.HasErrors() rather than v.HasErrors(), so messages left by
            // earlier calls also count as failure.
            return UError.HasErrors();
        }

        public bool Validate(AplicacaoServico app)
        {
            Validator v = new Validator(ValidationLanguageEnum.Portuguese);

            // AplicacaoId must be non-zero, and Metodo and Servico must not be empty.
            v.That(app.AplicacaoId, "AplicacaoId").Not().IsZero("O id da aplicação é obrigatório.");
            v.That(app.Metodo, "Metodo").Not().IsEmpty("O método da aplicação é obrigatório.");
            v.That(app.Servico, "Servico").Not().IsEmpty("O serviço é obrigatório.");
                
            if (v.HasErrors())
            {
                v.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }
 
        #region Implementation of IBaseRepository<Aplicacao>

        /// <summary>
        /// Applies the same three rules as Validate(app, true): Nome and TestUrl are required, and
        /// Url is required and must be a valid URL. Add calls this before base.Add.
        /// </summary>
        public override bool IsInvalid(Aplicacao app)
        {
            Validator v = new Validator(ValidationLanguageEnum.Portuguese);

            v.That(app.Nome, "Nome").Not().IsEmpty("O nome da aplicação é obrigatório.");
               
            v.That(app.Url, "Url").Not().IsEmpty("A url da aplicação é obrigatório.")
                .IsURL("A url deve ser um endereço web válido.");
            
            v.That(app.TestUrl, "TestUrl").Not().IsEmpty("A url de teste do aplicativo é obrigatória.");

            if (v.HasErrors())
            {
                v.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            return UError.HasErrors();
        }

        #endregion
    }
}
