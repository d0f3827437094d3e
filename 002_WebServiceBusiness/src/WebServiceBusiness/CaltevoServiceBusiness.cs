/*
 * Exposes user lookup, login, release and pending-document report operations as web service
 * methods, each of which hands its work to Execute as a lambda that receives a fresh UnitOfWork.
 * Execute clears the shared UError messages, asks RepAplicacao whether the caller may use this
 * service and method (using the request referer and Basic credentials unless the instance was
 * built with test set to true), runs the lambda, and turns a denial into HTTP 401 and any
 * exception into HTTP 500 while returning default(T). Inside the lambdas, repositories and domain
 * objects taken from the unit load Usuario entities, photo paths are prefixed with the UrlPath app
 * setting, and ServiceUtils.ConvertChilds maps entities to models. The pending reports build raw
 * SQL text and map each row to ListaResidentePendenteModel. EnderecoClear is the one public method
 * that opens its own unit outside Execute.
 */
namespace WebServiceBusiness
{
    using Business;
    using Business.Domain;
    using Business.Utils;
    using Data.Entities;
    using Data.Entities.Anuidade;
    using Data.Entities.Evento;
    using Data.Entities.Financeiro;
    using Newtonsoft.Json;
    using CaltevoModels.Models;
    using SgunModels.Models;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Servico de Usuário.
    /// </summary>
    public partial class CaltevoServiceBusiness
    {
        /// <summary>
        /// The _service name
        /// </summary>
        private const string _serviceName = "CaltevoService";

        /// <summary>
        /// The _test
        /// </summary>
        private bool _test;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaltevoServiceBusiness"/> class.
        /// </summary>
        /// <param name="test">if set to <c>true</c> [test].</param>
        public CaltevoServiceBusiness(bool test = false)
        {
            // Stores the test flag that Execute reads on every call; with true, Execute skips
            // reading the referer and credentials and runs the lambda whatever AllowAccess
            // answers, so calls can run without an HTTP request context for the access data.
            this._test = test;
        }

        /// <summary>
        /// Federadas
        /// </summary>
        public string Febrasgo(FebrasgoModel model)
        {
            // The method name string passed to Execute is what AllowAccess checks against the
            // service name, so it must match the name the access configuration expects for this
            // operation.
            return Execute("Febrasgo", model, unit =>
            {
                var usuarioDomain = unit.GetUsuarioDomain();
                // All the synchronisation work happens in the domain object's SyncFebrago; this
                // method only wraps it in the access check and error handling of Execute and
                // returns its string result unchanged.
                return usuarioDomain.SyncFebrago(model, unit);
            });
        }

        /// <summary>
        /// Faz o login do usuário.
        /// </summary>
        public string Login(LoginModel model)
        {
            // The model goes to Execute before the lambda runs, so the access check receives the
            // serialized login data, including the password as sent by the caller.
            return Execute("Login", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                var usuarioDomain = unit.GetUsuarioDomain();

                // A first lookup by user name and password (with an empty third argument) decides
                // whether the credentials match at all; only when it finds a user does the domain
                // login run, so a wrong password never reaches usuarioDomain.Login.
                if (_Usuarios.GetUsuario(model.UserName, model.Password, "") == null)
                {
                    // Execute cleared UError at the start of this call, so SendErrors reports only
                    // this message and not errors left over from an earlier request.
                    UError.AddMessage("Login e/ou senha inválidos.");
                    return UMessage.SendErrors();
                }
                // The domain object receives the same user name and password again and produces
                // the returned string; the user found by the check above is not passed on.
                return usuarioDomain.Login(model.UserName, model.Password);
            });
        }

        /// <summary>
        /// Faz o login por Inscricao de ID ou CPF.
        /// </summary>
        public string LoginByInscricaoIdOrCpf(string model)
        {
            // The raw string is passed both as the access-check model and as the login argument,
            // so whatever identifier the caller sends is serialized and checked before the domain
            // login sees it.
            return Execute("LoginByInscricaoIdOrCpf", model, unit =>
            {
                var usuarioDomain = unit.GetUsuarioDomain();
                // The choice between treating the value as an inscription id or a CPF is made
                // inside the domain method; this wrapper adds no parsing or validation.
                return usuarioDomain.LoginByInscricaoIdOrCpf(model);
            });
        }

        /// <summary>
        /// Faz o login de outro usuário somente pelo CPF.
        /// </summary>
        public string LoginOtherUserByCpf(string model)
        {
            // Unlike Login, this goes straight to the repository with no password check in this
            // method; the repository's LoginOnlyByCpf alone decides the result for the given CPF.
            return Execute("LoginOtherUserByCpf", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                // The repository's string result is returned as is; if the lookup throws, Execute
                // answers with HTTP 500 and this method returns null.
                return _Usuarios.LoginOnlyByCpf(model);
            });
        }

        /// <summary>
        /// Pega o usuário logado
        /// </summary>
        public UsuarioModel GetUserLogged(UserCookieModel model)
        {
            // The cookie model is serialized twice: once by Execute for the access check and once
            // below as the argument the repository uses to find the logged user.
            return Execute("GetUserLogged", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                // GetUsuarioLogged takes the cookie as JSON text, so property names of
                // UserCookieModel, as Newtonsoft serializes them, form the contract with the
                // repository.
                var login = _Usuarios.GetUsuarioLogged(JsonConvert.SerializeObject(model));

                // A stored relative photo path becomes a full URL by prefixing the UrlPath
                // setting; for example a setting of "/files/" and a path of "a.jpg" give
                // "/files/a.jpg". An empty or null path is left as is, so no bare prefix is
                // produced.
                if (!string.IsNullOrEmpty(login.PathFoto))
                    login.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + login.PathFoto;

                // The entity, with its photo path already rewritten, is mapped to UsuarioModel;
                // the prefix must be applied before this call so the model carries the full URL.
                return ServiceUtils.ConvertChilds<UsuarioModel>(login, unit);
                
            });
        }

        /// <summary>
        /// Recupera um usuário pelo Id.
        /// </summary>
        public UsuarioModel GetUserById(int model)
        {
            // Builds the full user model for an id, adding whether this year's annuity is paid,
            // the user's regional, and the name of the last editor.
            return Execute("GetUserById", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                var _Anuidade = unit.GetRepAnuidade();
                // Loads the user with its related collections, which the Anuidades, Enderecos and
                // LastModifiedByUsuario reads below depend on.
                var userDb = _Usuarios.GetUsuarioWithIncludes(model);

                // An unknown id returns null from the lambda, which Execute passes through, so
                // callers must handle a null model as "not found" rather than an error.
                if (userDb == null)
                    return null;

                // Fetches the most recent annuity for the current year; its AnoAnuidade is the
                // first year tested below.
                var lastAnnuity = _Anuidade.GetLastAnuidadeByCurrentYear();
                // AnuidadePaga is true when any of the user's annuities has a charge with status
                // Recebido and either matches the year of the latest annuity found above or the
                // current calendar year. For example, with the latest annuity in year Y and the
                // clock in year Y+1, a charge received for Y or for Y+1 both count. The value is
                // set on the entity before conversion so it flows into the model.
                userDb.AnuidadePaga = userDb.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Recebido) || userDb.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year && x.Cobranca.StatusCobranca == StatusCobranca.Recebido);
                
                // The photo URL is built before ConvertChilds so the model carries the prefixed
                // path, the same as in the other lookups.
                if (!string.IsNullOrEmpty(userDb.PathFoto))
                    userDb.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + userDb.PathFoto;

                // The model is created here, before the regional is worked out, which is why both
                // branches below copy Regional onto result by hand instead of relying on the
                // conversion.
                var result = ServiceUtils.ConvertChilds<UsuarioModel>(userDb, unit);

                // Takes the first address whose Tipo is exactly "Residencial"; with none, address
                // is null and the regional lookup below is skipped.
                var address = userDb.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial");

                // A regional is derived only when the category is not 3, no regional is set yet
                // (zero or negative), and a residential address exists; otherwise the stored value
                // is used unchanged.
                if (userDb.Categoria != 3 && userDb.Regional <= 0 && address != null)
                {
                    // Looks for the first city-regional pair whose Cidade equals the address city
                    // and takes its RegionalId; when no pair matches, the null-conditional yields
                    // null and ?? turns it into 0. The new value is written to the loaded entity,
                    // but this method calls no SaveChanges.
                    userDb.Regional = unit.GetRepCidadeRegional().GetAll().Select(x => x).FirstOrDefault(a => a.Cidade == address.Cidade)?.RegionalId ?? 0;

                    // Zero after the lookup means the city had no regional, so a default is
                    // needed.
                    if(userDb.Regional == 0)
                    {
                        // The RegionalPadrao setting supplies the fallback; a missing setting
                        // becomes "0" and so leaves the regional at 0, while a setting that is not
                        // a number makes Convert.ToInt32 throw, which Execute turns into HTTP 500.
                        userDb.Regional = Convert.ToInt32(UAppSettings.GetSetting("RegionalPadrao") ?? "0");
                    }

                    // The derived regional has to be copied onto the model because the model was
                    // built before it was computed.
                    result.Regional = userDb.Regional;
                }
                else
                {
                    // No derivation applied, so the model gets the entity's own regional value.
                    result.Regional = userDb.Regional;
                }

                // The last editor is optional; without this check, a user never edited by anyone
                // would cause a null reference when reading the name.
                if(userDb.LastModifiedByUsuario != null)
                {
                    result.LastModifiedByUsuarioNome = userDb.LastModifiedByUsuario.Nome;
                }

                // Returns the model with regional and editor name filled in; AnuidadePaga reached
                // it through the conversion above.
                return result;
            });
        }

        /// <summary>
        /// Recupera um usuário pelo Id.
        /// </summary>
        public UsuarioModel GetUserWithAnuidadesById(int model)
        {
            // Same loading and mapping as GetUserById but without the annuity-paid flag and the
            // regional derivation, so Regional and AnuidadePaga come straight from what is stored.
            return Execute("GetUserWithAnuidadesById", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                // Uses the same include-loading repository call as GetUserById, so the related
                // collections are present for the conversion.
                var user = _Usuarios.GetUsuarioWithIncludes(model);

                // An unknown id returns null to the caller instead of a model.
                if (user == null)
                    return null;
                
                if (!string.IsNullOrEmpty(user.PathFoto))
                    user.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + user.PathFoto;

                // The photo path is rewritten before mapping so the model gets the full URL.
                var result = ServiceUtils.ConvertChilds<UsuarioModel>(user, unit);

                // Fills the last editor's name only when there is one, avoiding a null reference
                // for users never edited.
                if(user.LastModifiedByUsuario != null)
                {
                    result.LastModifiedByUsuarioNome = user.LastModifiedByUsuario.Nome;
                }

                return result;
            });
        }

        /// <summary>
        /// Looks a user up by the given string through the repository's login-based lookup and
        /// returns the mapped model, or null when nothing matches.
        /// </summary>
        public UsuarioModel GetUserByCpf(string model)
        {
            return Execute("GetUserByCpf", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();
                // The string is passed as a login value to GetUsuarioByLoginWithIncludes, so it
                // must be in whatever form the login column stores.
                var user = _Usuarios.GetUsuarioByLoginWithIncludes(model);

                // Only a found user is mapped; the photo prefix is applied first so the model
                // holds the full URL.
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(user.PathFoto))
                        user.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + user.PathFoto;

                    return ServiceUtils.ConvertChilds<UsuarioModel>(user, unit);
                }

                // Reached only when no user was found, so null means "not found" while an
                // exception would also give null through Execute.
                return null;
            });
        }

        /// <summary>
        /// Recupera um usuário pelo Login e Password.
        /// </summary>
        public UsuarioModel GetUserByLoginAndPass(LoginModel model)
        {
            // Execute serializes the model for the access check before this lambda runs, so any
            // change made to the password below is not seen by that check.
            return Execute("GetUserByLoginAndPass", model, unit =>
            {
                var _Usuarios = unit.GetRepUsuario();

                // When LoginByAdmin is set, the password sent is not used directly but first
                // passed through XoftDecode with the Keyword app setting.
                if (model.LoginByAdmin)
                {
                    // The result overwrites model.Password, so the caller's model object holds the
                    // converted value after this call returns.
                    model.Password = Cripto.XoftDecode(model.Password, ConfigurationManager.AppSettings["Keyword"]);
                }

                // Looks the user up with the (possibly converted) password and an empty third
                // argument, loading annuities along with the user.
                var user = _Usuarios.GetUsuarioWithAnuidades(model.UserName, model.Password, "");

                if (user != null)
                {
                    if (!string.IsNullOrEmpty(user.PathFoto))
                        user.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + user.PathFoto;

                    return ServiceUtils.ConvertChilds<UsuarioModel>(user, unit);
                }

                // No match returns null, the same value Execute returns on denial or failure, so
                // callers cannot tell these cases apart from the return value alone.
                return null;
            });
        }

        /// <summary>
        /// Removes every address of the given user through the repository. It does not go through
        /// Execute, so there is no access check, no clearing of UError and no HTTP status handling:
        /// any exception reaches the caller directly.
        /// </summary>
        public void EnderecoClear(int id)
        {
            // The unit is created and disposed here, so the repository work happens inside this
            // using block only.
            using (UnitOfWork unit = new UnitOfWork())
            {
                var repUsuario = unit.GetRepUsuario();

                // Whether this write is persisted is decided inside RemoveAllEnderecos, since no
                // SaveChanges call appears in this method.
                repUsuario.RemoveAllEnderecos(id);
            }
        }

        /// <summary>
        /// Recupera uma lista dos usuários cadastrados no sistema.
        /// </summary>
        public List<UsuarioExcelModel> GetListUserByFilter(FiltroExportarUsuarioModel model)
        {
            // Projects each filtered user into a flat export row, copying scalar fields and
            // converting child collections. The current associate relation and non-associate
            // relation are the single entries whose DataFim is null; if a user has more than one
            // open entry, SingleOrDefault throws, Execute answers with HTTP 500 and the method
            // returns null. With no open entry, ConvertChilds receives null for that field.
            return Execute("GetListUserByFilter", model, unit =>
                unit.GetRepUsuario().GetListUsuario(model)
                .Select(x => new UsuarioExcelModel()
                {
                    Nome = x.Nome,
                    Login = x.Login,
                    Rg = x.Rg,
                    DataNascimento = x.DataNascimento,
                    Sexo = x.Sexo,
                    NewsLetter = x.NewsLetter,
                    Crm = x.Crm,
                    CrmUf = x.CrmUf,
                    Tego = x.Tego,
                    IsAdmin = x.IsAdmin,
                    DataInclusao = x.DataInclusao,
                    Enderecos = ServiceUtils.ConvertChilds<List<EnderecoModel>>(x.Enderecos),
                    Emails = ServiceUtils.ConvertChilds<List<EmailModel>>(x.Emails),
                    Telefones = ServiceUtils.ConvertChilds<List<TelefoneModel>>(x.Telefones),
                    Formacoes = ServiceUtils.ConvertChilds<List<FormacaoModel>>(x.Formacoes),
                    RelUsuarioAssociado = ServiceUtils.ConvertChilds<RelUsuarioAssociadoModel>(x.RelUsuarioAssociado.SingleOrDefault(r => r.DataFim == null)),
                    RelNaoAssociado = ServiceUtils.ConvertChilds<RelNaoAssociadoModel>(x.RelUsuarioNaoAssociado.SingleOrDefault(r => r.DataFim == null))
                })
                .ToList());
        }

        /// <summary>
        /// Recupera uma lista dos usuários cadastrados no sistema para preencher a por autocomplete.
        /// </summary>
        public List<UsuarioModel> GetUserByAutocomplete(string term, int registers)
        {
            // The search term doubles as the access-check model; the registers count goes
            // unchanged to the repository, which shapes the result list before it is converted
            // with the unit.
            return Execute("GetUserByAutocomplete", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetUserByAutocomplete(term, registers), unit));
        }

        /// <summary>
        /// Recupera uma lista dos usuários sócios cadastrados no sistema para preencher a por autocomplete.
        /// </summary>
        public List<UsuarioModel> GetUserSocioByAutocomplete(string term, int registers)
        {
            // Same shape as GetUserByAutocomplete, but the candidate list comes from the
            // repository's associate-only autocomplete query.
            return Execute("GetUserSocioByAutocomplete", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetUserSocioByAutocomplete(term, registers), unit));
        }

        /// <summary>
        /// Recupera as inscrições em eventos do usuário pelo CPF.
        /// </summary>
        public List<UsuarioEventoModel> GetUserEventoByCpf(string model)
        {
            // Returns the user's event inscriptions found by login value, mapped to
            // UsuarioEventoModel with the unit passed to the conversion.
            return Execute("GetUserEventoByCpf", model, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioEventoModel>>(unit.GetRepUsuarioEvento().GetUsuarioEventoByLogin(model), unit));
        }

        /// <summary>
        /// Get patrocinadores lookup
        /// </summary>
        public List<UsuarioModel> GetPatrocinadorByAutocomplete(string term, int registers)
        {
            // Autocomplete over the repository's sponsor query; term and registers are forwarded
            // without change.
            return Execute("GetPatrocinadorByAutocomplete", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetPatrocinadorByAutocomplete(term, registers), unit));
        }

        /// <summary>
        /// Get fornecedores lookup
        /// </summary>
        public List<UsuarioModel> GetFornecedorByAutocomplete(string term, int registers)
        {
            // Autocomplete over the repository's supplier query; term and registers are forwarded
            // without change.
            return Execute("GetFornecedorByAutocomplete", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetFornecedorByAutocomplete(term, registers), unit));
        }

        /// <summary>
        /// Get responsaveis lookup
        /// </summary>
        public List<UsuarioModel> GetResponsavelByAutocomplete(string term, int registers)
        {
            // Autocomplete over the repository's responsible-person query; term and registers are
            // forwarded without change.
            return Execute("GetResponsavelByAutocomplete", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetResponsavelByAutocomplete(term, registers), unit));
        }

        /// <summary>
        /// Get usuarios by email lookup
        /// </summary>
        public List<UsuarioModel> GetUserByAutocompleteWithEmail(string term, int registers)
        {
            // Autocomplete variant whose repository query also takes e-mail into account; the
            // result is mapped the same way as the other lookups.
            return Execute("GetUserByAutocompleteWithEmail", term, unit =>
                ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetUserByAutocompleteWithEmail(term, registers), unit));
        }
        
        /// <summary>
        /// Recupera uma lista dos usuários cadastrados no sistema para DataTable.
        /// </summary>
        public ListModel<ListaUsuarioModel> GetAllUsers(ListModelWithFilter<UsuarioFiltroModel> model)
        {
            // Feeds the filtered user query into UDataTable, which produces the page described by
            // the incoming model.
            return Execute("GetAllUsers", model, unit =>
                {
                    // Only the filter part of the model selects users; paging and the rest of the
                    // model are applied later by GetResultModel.
                    var dt = new UDataTable<Usuario, ListaUsuarioModel>(unit.GetRepUsuario().GetListUsuario(model.Filter));
                    // GetResultModel receives the whole model and the unit, so paging values from
                    // the request shape the returned ListModel.
                    return dt.GetResultModel(model, unit);
                });
        }

        /// <summary>
        /// Recupera uma lista dos usuários cadastrados no sistema para DataTable.
        /// </summary>
        public ListModel<UsuarioModel> GetUsersOutraFederadaByEvento(ListModelWithFilter<UsuarioFiltroModel> model)
        {
            // Lists users tied to another federation for the filter's year, optionally narrowed to
            // a set of ids, as a single unpaged list.
            return Execute("GetUsersOutraFederadaByEvento", model, unit =>
                {
                    // When Filter.Ids has entries, only users whose Id is in that list are kept;
                    // an empty list means no narrowing. A null Ids makes Any throw, which Execute
                    // turns into HTTP 500. registersPerPage set to int.MaxValue lets the whole
                    // result fit on one page.
                    var dt = new UDataTable<Usuario, UsuarioModel>(
                        model.Filter.Ids.Any() ?
                        unit.GetRepUsuario().GetUsuarioByOutraFederada(model.Filter.Ano).Where(x => model.Filter.Ids.Contains(x.Id)) :
                        unit.GetRepUsuario().GetUsuarioByOutraFederada(model.Filter.Ano), registersPerPage: int.MaxValue);
                    // Paging and conversion happen in GetResultModel with the request model, just
                    // as in GetAllUsers.
                    return dt.GetResultModel(model, unit);
                });
        }

        /// <summary>
        /// Grants a user access to event inscriptions in one of three ways: for the whole current
        /// year, for a single event, or for every event that has not yet ended. Each path that
        /// changes data updates and saves the user before returning a success message.
        /// </summary>
        public string LiberarInscricao(UsuarioLiberadoEventoModel model)
        {
            // A null model is passed to Execute, so the access check sees the serialized value
            // "null" instead of the request data.
            return Execute("LiberarInscricao", null, unit =>
            {
                var _Users = unit.GetRepUsuario();
                // A missing user leaves user null; every path below checks it, so an unknown id
                // ends at the final error message.
                var user = _Users.GetUsuarioById(model.UsuarioId);

                // The yearly path marks the current year's UsuarioAno instead of adding per-event
                // entries.
                if (model.isAnualLiberation)
                {
                    var _Eventos = unit.GetRepEvento();

                    var allEventosIds = user?.EventosLiberados.Select(x => x.Id);
                    DateTime today = DateTime.Now;
                    
                    if (user != null)
                    {
                        // Picks the user's year record whose Ano equals today's year; the release
                        // is stored on that record.
                        UsuarioAno usuarioAno = user.UsuarioAnos.FirstOrDefault(x => x.Ano == today.Year);

                        // With no record for the current year nothing is changed, and the failure
                        // text is sent through SendSuccess, so the message kind is success even
                        // though no release happened.
                        if (usuarioAno == null)
                            return UMessage.SendSuccess("Falha ao realizar liberação. O inscrito não possui usuário para o ano Atual");

                        // Setting LiberacaoEventos on the year record is the whole yearly release;
                        // no event entries are added on this path.
                        usuarioAno.LiberacaoEventos = true;
                        // The user is updated and saved so the change made on its UsuarioAnos
                        // record is written in the same save.
                        _Users.Update(user);
                        _Users.SaveChanges();

                        return UMessage.SendSuccess("Inscrição liberada para este usuário em todos os eventos do ano.");
                    }
                }
                else
                {
                    // A single event is released only for a positive EventoId; zero means every
                    // open event, and a negative value matches no branch and ends at the error
                    // message.
                    if (user != null && model.EventoId > 0)
                    {
                        // Adds the event only when no existing release has this EventoId, so a
                        // repeat request adds no duplicate; it then falls through to the final
                        // error message rather than a success.
                        if (user.EventosLiberados.All(x => x.EventoId != model.EventoId))
                        {
                            // The request model itself is converted into the new
                            // UsuarioLiberadoEvento entry, so its fields, including EventoId,
                            // become the stored release.
                            user.EventosLiberados.Add(ServiceUtils.ConvertChilds<UsuarioLiberadoEvento>(model));
                            _Users.Update(user);
                            _Users.SaveChanges();
                            return UMessage.SendSuccess("Inscrição liberada para este usuário.");
                        }
                    }
                    // EventoId of zero means release for every event still running.
                    if (user != null && model.EventoId == 0)
                    {
                        var _Eventos = unit.GetRepEvento();

                        // The ids already released are collected so those events are skipped and
                        // none is released twice.
                        var liberados = user.EventosLiberados.Select(x => x.EventoId);
                        DateTime today = DateTime.Now;
                        // Selects events whose DataFinal is after now and that are not yet
                        // released, and adds one entry for each; events already finished are left
                        // out.
                        _Eventos.Where(x => x.DataFinal > today && !liberados.Contains(x.Id)).ToList().ForEach(y =>
                        {
                            // model.EventoId is overwritten before each conversion so each new
                            // entry takes that event's id; afterwards the model holds the id of
                            // the last event processed.
                            model.EventoId = y.Id;
                            user.EventosLiberados.Add(ServiceUtils.ConvertChilds<UsuarioLiberadoEvento>(model));
                        });
                        _Users.Update(user);
                        _Users.SaveChanges();

                        // Success is reported even when no open event was found, since the update
                        // and save run whether or not any entry was added.
                        return UMessage.SendSuccess("Inscrição liberada para este usuário em todos os eventos atualmente cadastrados.");
                    }
                }

                // Reached when the user was not found, when a single event was already released,
                // or when EventoId is negative.
                return UMessage.SendMessage("Ocorreu um erro interno e a inscrição não pode ser liberada para este usuário.", UMessageType.Error);
            });
        }

        /// <summary>
        /// Releases payment-slip handling for the user in the current year by setting both flags on
        /// the current year's record, then runs ValidaArquivoResidente and saves.
        /// </summary>
        public string LiberarBoleto(UsuarioLiberadoBoletoModel model)
        {
            return Execute("LiberarBoleto", null, unit =>
            {
                var _Users = unit.GetRepUsuario();
                // As in LiberarInscricao, an unknown UsuarioId leaves user null and leads to the
                // final error message.
                var user = _Users.GetUsuarioById(model.UsuarioId);
                DateTime today = DateTime.Now;

                if (user != null)
                {
                    // The release lives on the UsuarioAno record whose Ano is today's year, so a
                    // user without that record cannot be released here.
                    UsuarioAno usuarioAno = user.UsuarioAnos.FirstOrDefault(x => x.Ano == today.Year);

                    // The failure is reported through SendSuccess, so the message kind is success
                    // although nothing was changed.
                    if (usuarioAno == null)
                        return UMessage.SendSuccess("Falha ao realizar liberação. O médico não possui usuário para o ano Atual");

                    // A slip release also sets LiberacaoEventos, so after this call the user
                    // counts as released for events of the year as well.
                    usuarioAno.LiberacaoEventos = true;
                    usuarioAno.LiberacaoBoleto = true;

                    // ValidaArquivoResidente runs with the user id, null as second argument, and
                    // the id of the logged user from the request, after the flags are set in
                    // memory and before the user is saved.
                    ValidaArquivoResidente(user.Id, null, model.UsuarioLogadoId);

                    // Update and SaveChanges write the flag changes made on the user's year
                    // record.
                    _Users.Update(user);
                    _Users.SaveChanges();

                    return UMessage.SendSuccess("Boleto liberado para este usuário neste ano.");
                }

                // Reached only when no user exists for the given id.
                return UMessage.SendMessage("Ocorreu um erro interno e a boleto não pode ser liberado para este usuário.", UMessageType.Error);
            });
        }

        #region Relatórios

        /// <summary>
        /// Runs a raw SQL report of users in categories 1 and 2 who are not admins and who fail at
        /// least one of several checks for the current year, returning every row at once. The
        /// ListModel parameter is not read; RecordsTotal is the full row count.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> GetUsuariosComPendencia(ListModel model)
        {
            // A null model goes to Execute, so the access check receives "null" rather than any
            // request data.
            return Execute("GetUsuariosComPendencia", null, unit =>
            {
                // Enum members are turned into their integer values as text so they can be spliced
                // into the SQL; for example an enum member whose value is 2 becomes "2" in the IN
                // lists and CASE tests below.
                var cobrancaStatusCobrancaRecebido = ((int)StatusCobranca.Recebido).ToString();
                var cobrancaStatusCobrancaConfirmado = ((int)StatusCobranca.Confirmado).ToString();
                var usuarioCategoriaTermo = ((int)Categoria.TermoAceite).ToString();
                var usuarioCategoriaIntegrante = ((int)Categoria.Integrante).ToString();
                var usuarioCategoriaSolletro = ((int)Categoria.Solletro).ToString();
                var usuarioCategoriaColaborador = ((int)Categoria.Colaborador).ToString();
                var usuarioStatusAprovado = ((int)StatusAprovacao.Aprovado).ToString();
                var usuarioStatusAprovadoSupervisor = ((int)StatusAprovacao.AprovadoSupervisor).ToString();
                var usuarioStatusAprovadoPresidente = ((int)StatusAprovacao.AprovadoPresidente).ToString();

                // Each returned column is matched by name to a ListaResidentePendenteModel
                // property. ValInscr is '0' when no current-year paid Inscricao attachment with a
                // Download row exists; otherwise '2' when the newest DataModificacao among open
                // current-year associate relations is null, else '1'. Pago comes from a TOP 1 with
                // no ORDER BY, so with several current-year charges the chosen one is not fixed.
                // Because AND binds tighter than OR, the trailing previous-year Certificado clause
                // is outside the category and IsAdmin filter, so any user lacking that attachment
                // is returned too.
                var sql = @"
                    SELECT 
                    [Usuario].Id AS UsuarioId,
                    Usuario.Nome,
                    CASE WHEN Usuario.Categoria = " + usuarioCategoriaTermo + @" THEN 'Aderente'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaIntegrante + @" THEN 'Residente'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaSolletro + @" THEN 'Associado'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaColaborador + @" THEN 'Não Associado'
                        END AS Categoria,
                    CASE WHEN Usuario.ValidaCpf = 1 THEN 'Sim' 
                        ELSE 'Não' 
                    END AS Validado,
                    DocEncaminhado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocEncaminhado'),
                    DocAprovado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocAprovado'),
                    TituloEspecialidade=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Tipo = 'TituloEspecialidade'),

                    UsuarioLiberadoBoleto = (SELECT TOP 1 1
                                            FROM UsuarioLiberadoBoleto AS ulb
                                            WHERE ulb.Usuario_Id = Usuario.Id
                                            AND ulb.Vencimento >= GETDATE()),
                    
                    ValInscr = 
                        case when (SELECT TOP 1 c.Id
                                from 
	                            RelUsuarioAssociado as rel with (NOLOCK), 
	                            Anuidades as ann with (NOLOCK),
		                        Cobranca as c with (NOLOCK),
	                            Anexos as a with (NOLOCK)
                                INNER JOIN Download AS d WITH (NOLOCK)
                                ON d.AttachId = a.Id
		                        WHERE a.UsuarioId = Usuario.Id
			                        AND rel.Matricula = Usuario.RegistroAssociado 
			                        AND a.UsuarioId = rel.UsuarioId 
			                        AND a.Ano = rel.Ano 
			                        AND a.Tipo = 'Inscricao' 
			                        AND rel.Ano = Year(GETDATE()) 
			                        AND a.Ano = YEAR(GETDATE()) 
			                        AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                        and ann.CobrancaId = c.Id 
			                        AND ann.Usuario_Id = Usuario.Id 
			                        AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")) != 0
	                    then
		                    CASE WHEN (SELECT TOP 1 DataModificacao
                                        FROM RelUsuarioAssociado WITH (NOLOCK)
                                        where RelUsuarioAssociado.Ano = YEAR(GETDATE())
                                        and RelUsuarioAssociado.UsuarioId = Usuario.Id and RelUsuarioAssociado.DataFim Is NULL
                                        ORDER BY DataModificacao DESC ) is null
                            then '2'
                            else '1' END
                    else
                        '0'
                    END,
                    UrlFoto = Usuario.PathFoto
					,TemHotel = 
						case when (SELECT COUNT(erh.EventoId) FROM EventoRegistroHotel AS erh WITH (NOLOCK) 
						INNER JOIN Evento as e WITH (NOLOCK) ON erh.EventoId = e.Id
						WHERE erh.UsuarioId = Usuario.Id AND year(e.DataEvento) = Year(GETDATE())) = 0
						then '0'
						else '1'
					END
					,TemFormacao = 
						case when (SELECT COUNT(f.UsuarioId) FROM Formacoes as f WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON f.UsuarioId = an.Usuario_Id
						WHERE f.UsuarioId = Usuario.Id AND an.AnoAnuidade = Year(GETDATE())) > 0
						then '1'
						else '0'
						end
					,TemDocEncaminhado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocEncaminhado') = 0
						then '0'
						else '1'
						end
					,TemDocAprovado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocAprovado') = 0
						then '0'
						else '1'
						end
					,Pago = (SELECT TOP 1 CASE WHEN c.StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
							THEN '1'
							ELSE '0'
						END FROM Cobranca as c WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON c.Id = an.CobrancaID
						WHERE an.Usuario_Id = Usuario.Id AND an.AnoAnuidade = YEAR(GETDATE()) )
					,Status = 
						case WHEN (usuario.Status = " + usuarioStatusAprovado + @" or usuario.Status = " + usuarioStatusAprovadoSupervisor + @" or usuario.Status = " + usuarioStatusAprovadoPresidente + @") THEN '1'
						ELSE '0'
						end
					,UF = (
						SELECT TOP 1 UF FROM Endereco WITH (NOLOCK)
						WHERE Endereco.Tipo = 'Residencial' AND Endereco.UsuarioId = Usuario.Id
					)
					,RelUsuarioAssociadoId = (SELECT TOP 1 ra.Id FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,RelUsuarioAssociadoMatricula = (SELECT TOP 1 Matricula FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,AnexoCertificado = (SELECT TOP 1 anx.Id FROM Anexos AS anx WITH (NOLOCK) WHERE anx.UsuarioId = Usuario.Id AND Tipo = 'Certificado')
                FROM Usuario WITH (NOLOCK)

                WHERE (Usuario.Categoria in (1, 2) AND usuario.IsAdmin = 0)
                AND (
                    NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anexos 
                        WITH (NOLOCK) 
                        WHERE Anexos.UsuarioId = Usuario.Id 
                        AND Anexos.Ano = YEAR(GETDATE()) 
                        AND (Tipo in ('DocAprovado', 'DocEncaminhado') ) ) 
                    OR NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anuidades 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND AnoAnuidade = YEAR(GETDATE()) 
                        AND EXISTS(
                            SELECT TOP 1 1 
                            FROM Cobranca 
                            WITH (NOLOCK) 
                            WHERE Id = Anuidades.CobrancaId 
                            AND StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
                            AND EXISTS(
                                SELECT TOP 1 1 
                                FROM AbstractTransaction 
                                WITH (NOLOCK) 
                                WHERE CobrancaId = Cobranca.Id
                                    
                                    ) ) ) )
                    OR NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM UsuarioLiberadoBoleto
                        WITH (NOLOCK)
                        WHERE Usuario_Id = Usuario.Id
                        AND Vencimento >= GETDATE()
                    )
                    OR NOT EXISTS(
                        SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel WITH (NOLOCK), 
	                    Anexos as a with (NOLOCK), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK) 
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'Inscricao' 
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
                    OR NOT EXISTS(
	                    SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel with (nolock), 
	                    Anexos as a with (nolock), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK) 
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'TituloEspecialidade'
                            AND Usuario.Status in (3,5,6)
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
					)
					OR NOT EXISTS (
						SELECT TOP 1 1 FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Tipo = 'Certificado' AND Ano = (Year(GETDATE()) - 1)
					)
				";// filtro para nao apresentar abormados caso falte o certificado do ano anterior 2017-02-24
                
                // Database.SqlQuery maps each result row to ListaResidentePendenteModel by column
                // name, so a renamed alias in the SQL leaves the matching property at its default.
                var result = unit.GetContext().Database.SqlQuery<ListaResidentePendenteModel>(sql).ToList();

                // Data and RecordsTotal come from the same materialized list, so the total always
                // equals the number of rows returned.
                var listModel = new ListModel<ListaResidentePendenteModel>
                {
                    Data = result,
                    RecordsTotal = result.Count
                };

                // No paging is applied; the caller receives every matching row.
                return listModel;
            });
        }

        /// <summary>
        /// Same report shape as GetUsuariosComPendencia for categories 3, 4 and 7, with fewer
        /// checks: the current-year document attachment test and the previous-year certificate
        /// clause are absent. The ListModel parameter is not read.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> GetNaoAssociadosComPendencia(ListModel model)
        {
            return Execute("GetNaoAssociadosComPendencia", null, unit =>
            {
                var cobrancaStatusCobrancaRecebido = ((int)StatusCobranca.Recebido).ToString();
                var cobrancaStatusCobrancaConfirmado = ((int)StatusCobranca.Confirmado).ToString();
                var usuarioCategoriaNumerario = ((int)Categoria.Numerario).ToString();
                var usuarioCategoriaEquiparado = ((int)Categoria.Equiparado).ToString();
                var usuarioCategoriaFundador = ((int)Categoria.Fundador).ToString();
                var usuarioStatusAprovado = ((int)StatusAprovacao.Aprovado).ToString();
                var usuarioStatusAprovadoSupervisor = ((int)StatusAprovacao.AprovadoSupervisor).ToString();
                var usuarioStatusAprovadoPresidente = ((int)StatusAprovacao.AprovadoPresidente).ToString();

                // The Categoria CASE has labels for three enum values and no ELSE, so a category
                // without a label yields NULL. Here the Inscricao check in the WHERE clause also
                // needs a matching Download row, so a user whose inscription attachment has no
                // download is listed as pending. All the OR'ed checks sit inside the parentheses,
                // so the category and IsAdmin filter applies to every row.
                var sql = @"
                    SELECT 
                    [Usuario].Id AS UsuarioId,
                    Usuario.Nome,
                    CASE WHEN Usuario.Categoria = " + usuarioCategoriaNumerario + @" THEN 'Numerário'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaEquiparado + @" THEN 'Equiparado'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaFundador + @" THEN 'Fundador'
        				END AS Categoria,
                    CASE WHEN Usuario.ValidaCpf = 1 THEN 'Sim' 
                        ELSE 'Não' 
                    END AS Validado,
                    DocEncaminhado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocEncaminhado'),
                    DocAprovado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocAprovado'),
                    TituloEspecialidade=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Tipo = 'TituloEspecialidade'),

                    UsuarioLiberadoBoleto = (SELECT TOP 1 1
                                            FROM UsuarioLiberadoBoleto AS ulb
                                            WHERE ulb.Usuario_Id = Usuario.Id
                                            AND ulb.Vencimento >= GETDATE()),
                    
                    ValInscr = 
                        case when (SELECT TOP 1 c.Id
                                from 
	                            RelUsuarioAssociado as rel with (NOLOCK), 
	                            Anuidades as ann with (NOLOCK),
		                        Cobranca as c with (NOLOCK),
	                            Anexos as a with (NOLOCK)
                                INNER JOIN Download AS d WITH (NOLOCK)
                                ON d.AttachId = a.Id
		                        WHERE a.UsuarioId = Usuario.Id
			                        AND rel.Matricula = Usuario.RegistroAssociado 
			                        AND a.UsuarioId = rel.UsuarioId 
			                        AND a.Ano = rel.Ano 
			                        AND a.Tipo = 'Inscricao' 
			                        AND rel.Ano = Year(GETDATE()) 
			                        AND a.Ano = YEAR(GETDATE()) 
			                        AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                        and ann.CobrancaId = c.Id 
			                        AND ann.Usuario_Id = Usuario.Id 
			                        AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")) != 0
	                    then
		                    CASE WHEN (SELECT TOP 1 DataModificacao
                                        FROM RelUsuarioAssociado WITH (NOLOCK)
                                        where RelUsuarioAssociado.Ano = YEAR(GETDATE())
                                        and RelUsuarioAssociado.UsuarioId = Usuario.Id and RelUsuarioAssociado.DataFim Is NULL
                                        ORDER BY DataModificacao DESC ) is null
                            then '2'
                            else '1' END
                    else
                        '0'
                    END,
                    UrlFoto = Usuario.PathFoto
					,TemHotel = 
						case when (SELECT COUNT(erh.EventoId) FROM EventoRegistroHotel AS erh WITH (NOLOCK) 
						INNER JOIN Evento as e WITH (NOLOCK) ON erh.EventoId = e.Id
						WHERE erh.UsuarioId = Usuario.Id AND year(e.DataEvento) = Year(GETDATE())) = 0
						then '0'
						else '1'
					END
					,TemFormacao = 
						case when (SELECT COUNT(f.UsuarioId) FROM Formacoes as f WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON f.UsuarioId = an.Usuario_Id
						WHERE f.UsuarioId = Usuario.Id AND an.AnoAnuidade = Year(GETDATE())) > 0
						then '1'
						else '0'
						end
					,TemDocEncaminhado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocEncaminhado') = 0
						then '0'
						else '1'
						end
					,TemDocAprovado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocAprovado') = 0
						then '0'
						else '1'
						end
					,Pago = (SELECT TOP 1 CASE WHEN c.StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
							THEN '1'
							ELSE '0'
						END FROM Cobranca as c WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON c.Id = an.CobrancaID
						WHERE an.Usuario_Id = Usuario.Id AND an.AnoAnuidade = YEAR(GETDATE()) )
					,Status = 
						case WHEN (usuario.Status = " + usuarioStatusAprovado + @" or usuario.Status = " + usuarioStatusAprovadoSupervisor + @" or usuario.Status = " + usuarioStatusAprovadoPresidente + @") THEN '1'
						ELSE '0'
						end
					,UF = (
						SELECT TOP 1 UF FROM Endereco WITH (NOLOCK)
						WHERE Endereco.Tipo = 'Residencial' AND Endereco.UsuarioId = Usuario.Id
					)
					,RelUsuarioAssociadoId = (SELECT TOP 1 ra.Id FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,RelUsuarioAssociadoMatricula = (SELECT TOP 1 Matricula FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,AnexoCertificado = (SELECT TOP 1 anx.Id FROM Anexos AS anx WITH (NOLOCK) WHERE anx.UsuarioId = Usuario.Id AND Tipo = 'Certificado')
                FROM Usuario WITH (NOLOCK)
                WHERE (Usuario.Categoria in (3, 4, 7) AND usuario.IsAdmin = 0)
                AND (
                    NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anuidades 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND AnoAnuidade = YEAR(GETDATE()) 
                        AND EXISTS(
                            SELECT TOP 1 1 
                            FROM Cobranca 
                            WITH (NOLOCK) 
                            WHERE Id = Anuidades.CobrancaId 
                            AND StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
                            AND EXISTS(
                                SELECT TOP 1 1 
                                FROM AbstractTransaction 
                                WITH (NOLOCK) 
                                WHERE CobrancaId = Cobranca.Id
                                    
                                    ) ) ) )
                    OR NOT EXISTS(
                        SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel WITH (NOLOCK), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK),
	                    Anexos as a with (NOLOCK)
                        INNER JOIN Download AS d WITH (NOLOCK)
                          ON d.AttachId = a.Id
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'Inscricao' 
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
                    OR NOT EXISTS(
	                    SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel with (nolock), 
	                    Anexos as a with (nolock), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK) 
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'TituloEspecialidade'
                            AND Usuario.Status in (3,5,6)
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
                    OR NOT EXISTS(
                        SELECT TOP 1 1
                        FROM UsuarioLiberadoBoleto 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND Vencimento >= GETDATE()
                    )
				)
				";

                // Rows are mapped by column name to the same model type used by the other pending
                // reports, so all four can share one client-side layout.
                var result = unit.GetContext().Database.SqlQuery<ListaResidentePendenteModel>(sql).ToList();

                var listModel = new ListModel<ListaResidentePendenteModel>
                {
                    Data = result,
                    RecordsTotal = result.Count
                };

                return listModel;
            });
        }

        /// <summary>
        /// Pending report for category 6, non-admin users only, with the document, paid annuity,
        /// active slip release, inscription and specialty title checks. The ListModel parameter is
        /// not read.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> GetAgregadosComPendencia(ListModel model)
        {
            return Execute("GetAgregadosComPendencia", null, unit =>
            {
                var cobrancaStatusCobrancaRecebido = ((int)StatusCobranca.Recebido).ToString();
                var cobrancaStatusCobrancaConfirmado = ((int)StatusCobranca.Confirmado).ToString();
                var usuarioCategoriaAgregado = ((int)Categoria.Agregado).ToString();
                var usuarioCategoriaIntegrante = ((int)Categoria.Integrante).ToString();
                var usuarioCategoriaSolletro = ((int)Categoria.Solletro).ToString();
                var usuarioStatusAprovado = ((int)StatusAprovacao.Aprovado).ToString();
                var usuarioStatusAprovadoSupervisor = ((int)StatusAprovacao.AprovadoSupervisor).ToString();
                var usuarioStatusAprovadoPresidente = ((int)StatusAprovacao.AprovadoPresidente).ToString();

                // Only the Agregado value has a Categoria label, which fits the category 6 filter;
                // any other value would give NULL. As in GetNaoAssociadosComPendencia, every OR'ed
                // condition is inside the parentheses, so no row outside the category and IsAdmin
                // filter can appear.
                var sql = @"
                    SELECT 
                    [Usuario].Id AS UsuarioId,
                    Usuario.Nome,
                    CASE WHEN Usuario.Categoria = " + usuarioCategoriaAgregado + @" THEN 'Agregado'
        				END AS Categoria,
                    CASE WHEN Usuario.ValidaCpf = 1 THEN 'Sim' 
                        ELSE 'Não' 
                    END AS Validado,
                    DocEncaminhado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocEncaminhado'),
                    DocAprovado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocAprovado'),
                    TituloEspecialidade=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Tipo = 'TituloEspecialidade'),

                    UsuarioLiberadoBoleto = (SELECT TOP 1 1
                                            FROM UsuarioLiberadoBoleto AS ulb
                                            WHERE ulb.Usuario_Id = Usuario.Id
                                            AND ulb.Vencimento >= GETDATE()),
                    
                    ValInscr = 
                        case when (SELECT TOP 1 c.Id
                                from 
	                            RelUsuarioAssociado as rel with (NOLOCK), 
	                            Anuidades as ann with (NOLOCK),
		                        Cobranca as c with (NOLOCK),
	                            Anexos as a with (NOLOCK)
                                INNER JOIN Download AS d WITH (NOLOCK)
                                ON d.AttachId = a.Id
		                        WHERE a.UsuarioId = Usuario.Id
			                        AND rel.Matricula = Usuario.RegistroAssociado 
			                        AND a.UsuarioId = rel.UsuarioId 
			                        AND a.Ano = rel.Ano 
			                        AND a.Tipo = 'Inscricao' 
			                        AND rel.Ano = Year(GETDATE()) 
			                        AND a.Ano = YEAR(GETDATE()) 
			                        AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                        and ann.CobrancaId = c.Id 
			                        AND ann.Usuario_Id = Usuario.Id 
			                        AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")) != 0
	                    then
		                    CASE WHEN (SELECT TOP 1 DataModificacao
                                        FROM RelUsuarioAssociado WITH (NOLOCK)
                                        where RelUsuarioAssociado.Ano = YEAR(GETDATE())
                                        and RelUsuarioAssociado.UsuarioId = Usuario.Id and RelUsuarioAssociado.DataFim Is NULL
                                        ORDER BY DataModificacao DESC ) is null
                            then '2'
                            else '1' END
                    else
                        '0'
                    END,
                    UrlFoto = Usuario.PathFoto
					,TemHotel = 
						case when (SELECT COUNT(erh.EventoId) FROM EventoRegistroHotel AS erh WITH (NOLOCK) 
						INNER JOIN Evento as e WITH (NOLOCK) ON erh.EventoId = e.Id
						WHERE erh.UsuarioId = Usuario.Id AND year(e.DataEvento) = Year(GETDATE())) = 0
						then '0'
						else '1'
					END
					,TemFormacao = 
						case when (SELECT COUNT(f.UsuarioId) FROM Formacoes as f WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON f.UsuarioId = an.Usuario_Id
						WHERE f.UsuarioId = Usuario.Id AND an.AnoAnuidade = Year(GETDATE())) > 0
						then '1'
						else '0'
						end
					,TemDocEncaminhado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocEncaminhado') = 0
						then '0'
						else '1'
						end
					,TemDocAprovado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocAprovado') = 0
						then '0'
						else '1'
						end
					,Pago = (SELECT TOP 1 CASE WHEN c.StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
							THEN '1'
							ELSE '0'
						END FROM Cobranca as c WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON c.Id = an.CobrancaID
						WHERE an.Usuario_Id = Usuario.Id AND an.AnoAnuidade = YEAR(GETDATE()) )
					,Status = 
						case WHEN (usuario.Status = " + usuarioStatusAprovado + @" or usuario.Status = " + usuarioStatusAprovadoSupervisor + @" or usuario.Status = " + usuarioStatusAprovadoPresidente + @") THEN '1'
						ELSE '0'
						end
					,UF = (
						SELECT TOP 1 UF FROM Endereco WITH (NOLOCK)
						WHERE Endereco.Tipo = 'Residencial' AND Endereco.UsuarioId = Usuario.Id
					)
					,RelUsuarioAssociadoId = (SELECT TOP 1 ra.Id FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,RelUsuarioAssociadoMatricula = (SELECT TOP 1 Matricula FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,AnexoCertificado = (SELECT TOP 1 anx.Id FROM Anexos AS anx WITH (NOLOCK) WHERE anx.UsuarioId = Usuario.Id AND Tipo = 'Certificado')
                FROM Usuario WITH (NOLOCK)
                WHERE (Usuario.Categoria in (6) AND usuario.IsAdmin = 0)
                AND (
                    NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anexos 
                        WITH (NOLOCK) 
                        WHERE Anexos.UsuarioId = Usuario.Id 
                        AND Anexos.Ano = YEAR(GETDATE()) 
                        AND (Tipo in ('DocAprovado', 'DocEncaminhado') ) ) 
                    OR NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anuidades 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND AnoAnuidade = YEAR(GETDATE()) 
                        AND EXISTS(
                            SELECT TOP 1 1 
                            FROM Cobranca 
                            WITH (NOLOCK) 
                            WHERE Id = Anuidades.CobrancaId 
                            AND StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
                            AND EXISTS(
                                SELECT TOP 1 1 
                                FROM AbstractTransaction 
                                WITH (NOLOCK) 
                                WHERE CobrancaId = Cobranca.Id
                                    
                                    ) ) ) )
                    OR NOT EXISTS(
                        SELECT TOP 1 1
                        FROM UsuarioLiberadoBoleto 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND Vencimento >= GETDATE()
                    )
                    OR NOT EXISTS(
	                    SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel WITH (NOLOCK), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK),
	                    Anexos as a with (NOLOCK)
                        INNER JOIN Download AS d WITH (NOLOCK)
                          ON d.AttachId = a.Id
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'Inscricao' 
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
                    OR NOT EXISTS(
	                    SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel with (nolock), 
	                    Anexos as a with (nolock), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK) 
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'TituloEspecialidade'
                            AND Usuario.Status in (3,5,6)
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
				)
				";

                // The same SqlQuery mapping and full-list return as in the other pending reports.
                var result = unit.GetContext().Database.SqlQuery<ListaResidentePendenteModel>(sql).ToList();

                var listModel = new ListModel<ListaResidentePendenteModel>
                {
                    Data = result,
                    RecordsTotal = result.Count
                };

                return listModel;
            });
        }
        /// <summary>
        /// Combined pending report over categories 3, 4, 6 and 7 that applies the paid annuity,
        /// inscription and specialty title checks but not the current-year document test or the
        /// active slip release test used by the narrower reports. The ListModel parameter is not
        /// read.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> GetAllComPendencia(ListModel model)
        {
            return Execute("GetAllComPendencia", null, unit =>
            {
                var cobrancaStatusCobrancaRecebido = ((int)StatusCobranca.Recebido).ToString();
                var cobrancaStatusCobrancaConfirmado = ((int)StatusCobranca.Confirmado).ToString();
                var usuarioCategoriaNumerario = ((int)Categoria.Numerario).ToString();
                var usuarioCategoriaEquiparado = ((int)Categoria.Equiparado).ToString();
                var usuarioCategoriaFundador = ((int)Categoria.Fundador).ToString();
                var usuarioCategoriaAgregado = ((int)Categoria.Agregado).ToString();
                var usuarioStatusAprovado = ((int)StatusAprovacao.Aprovado).ToString();
                var usuarioStatusAprovadoSupervisor = ((int)StatusAprovacao.AprovadoSupervisor).ToString();
                var usuarioStatusAprovadoPresidente = ((int)StatusAprovacao.AprovadoPresidente).ToString();

                // Four Categoria labels cover the enum values spliced in above; a stored category
                // outside those gives NULL for the column. A user is listed when any one of the
                // three NOT EXISTS checks holds, for example a non-admin user of category 4 with a
                // received charge for this year but no Inscricao attachment with a Download row.
                var sql = @"
                    SELECT 
                    [Usuario].Id AS UsuarioId,
                    Usuario.Nome,
                    CASE WHEN Usuario.Categoria = " + usuarioCategoriaNumerario + @" THEN 'Numerário'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaEquiparado + @" THEN 'Equiparado'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaFundador + @" THEN 'Fundador'
        				  WHEN Usuario.Categoria = " + usuarioCategoriaAgregado + @" THEN 'Agregado'
        				END AS Categoria,
                    CASE WHEN Usuario.ValidaCpf = 1 THEN 'Sim' 
                        ELSE 'Não' 
                    END AS Validado,
                    DocEncaminhado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocEncaminhado'),
                    DocAprovado=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Ano = Year(GETDATE()) AND Anexos.Tipo = 'DocAprovado'),
                    TituloEspecialidade=(SELECT TOP 1 Id FROM Anexos WITH (NOLOCK) WHERE Anexos.UsuarioId = Usuario.Id AND Anexos.Tipo = 'TituloEspecialidade'),

                    UsuarioLiberadoBoleto = (SELECT TOP 1 1
                                            FROM UsuarioLiberadoBoleto AS ulb
                                            WHERE ulb.Usuario_Id = Usuario.Id
                                            AND ulb.Vencimento >= GETDATE()),
                    
                    ValInscr = 
                        case when (SELECT TOP 1 c.Id
                                from 
	                            RelUsuarioAssociado as rel with (NOLOCK), 
	                            Anuidades as ann with (NOLOCK),
		                        Cobranca as c with (NOLOCK),
	                            Anexos as a with (NOLOCK)
                                INNER JOIN Download AS d WITH (NOLOCK)
                                ON d.AttachId = a.Id
		                        WHERE a.UsuarioId = Usuario.Id
			                        AND rel.Matricula = Usuario.RegistroAssociado 
			                        AND a.UsuarioId = rel.UsuarioId 
			                        AND a.Ano = rel.Ano 
			                        AND a.Tipo = 'Inscricao' 
			                        AND rel.Ano = Year(GETDATE()) 
			                        AND a.Ano = YEAR(GETDATE()) 
			                        AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                        and ann.CobrancaId = c.Id 
			                        AND ann.Usuario_Id = Usuario.Id 
			                        AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")) != 0
	                    then
		                    CASE WHEN (SELECT TOP 1 DataModificacao
                                        FROM RelUsuarioAssociado WITH (NOLOCK)
                                        where RelUsuarioAssociado.Ano = YEAR(GETDATE())
                                        and RelUsuarioAssociado.UsuarioId = Usuario.Id and RelUsuarioAssociado.DataFim Is NULL
                                        ORDER BY DataModificacao DESC ) is null
                            then '2'
                            else '1' END
                    else
                        '0'
                    END,
                    UrlFoto = Usuario.PathFoto
					,TemHotel = 
						case when (SELECT COUNT(erh.EventoId) FROM EventoRegistroHotel AS erh WITH (NOLOCK) 
						INNER JOIN Evento as e WITH (NOLOCK) ON erh.EventoId = e.Id
						WHERE erh.UsuarioId = Usuario.Id AND year(e.DataEvento) = Year(GETDATE())) = 0
						then '0'
						else '1'
					END
					,TemFormacao = 
						case when (SELECT COUNT(f.UsuarioId) FROM Formacoes as f WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON f.UsuarioId = an.Usuario_Id
						WHERE f.UsuarioId = Usuario.Id AND an.AnoAnuidade = Year(GETDATE())) > 0
						then '1'
						else '0'
						end
					,TemDocEncaminhado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocEncaminhado') = 0
						then '0'
						else '1'
						end
					,TemDocAprovado = 
						case when (SELECT COUNT(Id) FROM Anexos as a WITH (NOLOCK) WHERE a.UsuarioId = Usuario.Id AND a.Ano = Year(GETDATE())AND a.Tipo = 'DocAprovado') = 0
						then '0'
						else '1'
						end
					,Pago = (SELECT TOP 1 CASE WHEN c.StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
							THEN '1'
							ELSE '0'
						END FROM Cobranca as c WITH (NOLOCK)
						INNER JOIN Anuidades as an WITH (NOLOCK) ON c.Id = an.CobrancaID
						WHERE an.Usuario_Id = Usuario.Id AND an.AnoAnuidade = YEAR(GETDATE()) )
					,Status = 
						case WHEN (usuario.Status = " + usuarioStatusAprovado + @" or usuario.Status = " + usuarioStatusAprovadoSupervisor + @" or usuario.Status = " + usuarioStatusAprovadoPresidente + @") THEN '1'
						ELSE '0'
						end
					,UF = (
						SELECT TOP 1 UF FROM Endereco WITH (NOLOCK)
						WHERE Endereco.Tipo = 'Residencial' AND Endereco.UsuarioId = Usuario.Id
					)
					,RelUsuarioAssociadoId = (SELECT TOP 1 ra.Id FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,RelUsuarioAssociadoMatricula = (SELECT TOP 1 Matricula FROM RelUsuarioAssociado AS ra WITH (NOLOCK) WHERE ra.UsuarioId = Usuario.Id AND ra.Ano = Year(GETDATE()))
					,AnexoCertificado = (SELECT TOP 1 anx.Id FROM Anexos AS anx WITH (NOLOCK) WHERE anx.UsuarioId = Usuario.Id AND Tipo = 'Certificado')
                FROM Usuario WITH (NOLOCK)
                WHERE (Usuario.Categoria in (3, 4, 6, 7) AND usuario.IsAdmin = 0)
                AND (
                    NOT EXISTS(
                        SELECT TOP 1 1 
                        FROM Anuidades 
                        WITH (NOLOCK) 
                        WHERE Usuario_Id = Usuario.Id 
                        AND AnoAnuidade = YEAR(GETDATE()) 
                        AND EXISTS(
                            SELECT TOP 1 1 
                            FROM Cobranca 
                            WITH (NOLOCK) 
                            WHERE Id = Anuidades.CobrancaId 
                            AND StatusCobranca IN (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
                            AND EXISTS(
                                SELECT TOP 1 1 
                                FROM AbstractTransaction 
                                WITH (NOLOCK) 
                                WHERE CobrancaId = Cobranca.Id
                                    
                                    ) ) ) )
                    OR NOT EXISTS(
                        SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel WITH (NOLOCK), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK),
	                    Anexos as a with (NOLOCK)
                        INNER JOIN Download AS d WITH (NOLOCK)
                          ON d.AttachId = a.Id
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'Inscricao' 
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
                    OR NOT EXISTS(
	                    SELECT TOP 1 1
	                    from 
	                    RelUsuarioAssociado as rel with (nolock), 
	                    Anexos as a with (nolock), 
	                    Anuidades as ann with (NOLOCK),
		                Cobranca as c with (NOLOCK) 
		                WHERE a.UsuarioId = Usuario.Id
			                AND rel.Matricula = Usuario.RegistroAssociado 
			                AND a.UsuarioId = rel.UsuarioId 
			                AND a.Ano = rel.Ano 
			                AND a.Tipo = 'TituloEspecialidade'
                            AND Usuario.Status in (3,5,6)
			                AND rel.Ano = Year(GETDATE()) 
			                AND a.Ano = YEAR(GETDATE()) 
			                AND ann.AnoAnuidade = Year(Getdate()) and Year(rel.Data) = YEAR(GETDATE())
			                and ann.CobrancaId = c.Id 
			                AND ann.Usuario_Id = Usuario.Id 
			                AND c.StatusCobranca in (" + cobrancaStatusCobrancaRecebido + @"," + cobrancaStatusCobrancaConfirmado + @")
		                )
				)
				";

                // Results are materialized here so the count below is taken from a list rather
                // than from a second query.
                var result = unit.GetContext().Database.SqlQuery<ListaResidentePendenteModel>(sql).ToList();

                var listModel = new ListModel<ListaResidentePendenteModel>
                {
                    Data = result,
                    RecordsTotal = result.Count
                };

                return listModel;
            });
        }

        /// <summary>
        /// Wraps the repository's associates-without-documents query in UDataTable and returns the
        /// result built from the request model.
        /// </summary>
        public ListModel<UsuarioModel> GetUsuariosSemDocumentacao(ListModel model)
        {
            return Execute("GetUsuariosSemDocumentacao", null, unit =>
            {
                var dt = new UDataTable<Usuario, UsuarioModel>(unit.GetRepUsuario().GetAssociadosSemDocumentacao());
                // false is passed as the third argument of GetResultModel, unlike GetAllUsers,
                // which uses the two-argument call.
                return dt.GetResultModel(model, unit, false);
            });
        }

        /// <summary>
        /// Same pattern as GetUsuariosSemDocumentacao over the repository's non-associate query.
        /// </summary>
        public ListModel<UsuarioModel> GetNaoAssociadosSemDocumentacao(ListModel model)
        {
            return Execute("GetNaoAssociadosSemDocumentacao", null, unit =>
            {
                var dt = new UDataTable<Usuario, UsuarioModel>(unit.GetRepUsuario().GetNaoAssociadosSemDocumentacao());
                return dt.GetResultModel(model, unit, false);
            });
        }

        /// <summary>
        /// Same pattern over the repository's query for Agregado users without documents.
        /// </summary>
        public ListModel<UsuarioModel> GetAgregadosSemDocumentacao(ListModel model)
        {
            return Execute("GetAgregadosSemDocumentacao", null, unit =>
            {
                var dt = new UDataTable<Usuario, UsuarioModel>(unit.GetRepUsuario().GetAgregadosSemDocumentacao());
                return dt.GetResultModel(model, unit, false);
            });
        }

        /// <summary>
        /// The pending summary is produced entirely by the RelAssociados repository; this method
        /// only adds the access check and error handling of Execute.
        /// </summary>
        public RetornoUsuariosComPendenciaModel GetListUsuariosComPendencia()
        {
            return Execute("GetListUsuariosComPendencia", null, unit =>
            {
                return unit.GetRepRelAssociados().GetListUsuariosComPendencia();
            });
        }

        #endregion

        #region Metodos Base

        /// <summary>
        /// Shared wrapper for every operation except EnderecoClear: opens one UnitOfWork per call,
        /// checks access for this service and the given method name, and runs func with that unit.
        /// On denial it sets HTTP 401, on any exception HTTP 500 with the exception message, and in
        /// both cases it returns default(T).
        /// </summary>
        public T Execute<T>(string methodName, object model, Func<UnitOfWork, T> func)
        {
            // UError messages are cleared before anything else so that messages added during this
            // call, such as in Login, are the only ones later reported.
            UError.ClearMessages();

            // retorno stays at default(T) unless func completes, so denied or failed calls return
            // null for reference types and zero or false for value types.
            T retorno = default(T);
            try
            {
                // The unit is disposed when the block ends, so entities returned by func must
                // already be converted to models; lazy loading after this point would have no open
                // unit.
                using (var unit = new UnitOfWork())
                {
                    RepAplicacao repAplicacao = unit.GetRepAplicacao();

                    // In test mode the referer stays empty and both credential entries stay null.
                    var originDomain = "";
                    string[] credentials = new string[2];

                    // Reading the referer and Basic header happens only outside test mode.
                    if (!_test)
                    {
                        originDomain = ServiceUtils.GetUrlReferer();
                        // When no Basic credentials can be read, a two-element array of nulls
                        // takes their place, so the indexing below does not fail on a missing
                        // header; an array shorter than two elements would throw and end in HTTP
                        // 500.
                        credentials = ServiceUtils.GetDecodedCredentialsForHeader("Basic") ?? new string[2];
                    }

                    // AllowAccess is evaluated before the || _test test, so it runs and receives
                    // the serialized model even in test mode, where its answer is then ignored.
                    // The model is serialized with Newtonsoft before func runs, so later changes
                    // inside func are not part of what is checked.
                    if (repAplicacao.AllowAccess(originDomain, credentials[0], credentials[1], _serviceName, methodName, new object[] { JsonConvert.SerializeObject(model) }) || _test)
                    {
                        // The lambda gets the same unit used for the access check, so all
                        // repository work for the call shares one context.
                        retorno = func.Invoke(unit);
                    }
                    else
                    {
                        // On denial the 401 status and a fixed description are set on the current
                        // web operation response, and the method then returns default(T).
                        System.ServiceModel.Web.OutgoingWebResponseContext response = System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse;
                        response.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                        response.StatusDescription = "Esta aplicação não tem acesso a este serviço!";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the access check, the lambda or the unit lands here; the
                // status becomes 500 and its description is the exception message.
                System.ServiceModel.Web.OutgoingWebResponseContext response = System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse;
                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.StatusDescription = ex.Message;
            }

            // String-returning operations therefore give null, not a UMessage payload, when access
            // is denied or an exception occurs; callers must read the HTTP status to tell why.
            return retorno;
        }
        #endregion
    }
}
