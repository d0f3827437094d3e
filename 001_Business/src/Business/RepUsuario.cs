/*
 * Stores, finds and changes Usuario records and their association categories on top of
 * GenericRepository<Usuario>. GetAll, Include and Where are overridden so that rows with IsDeleted
 * set are hidden, while the IncluseDeleteds variants skip that filter. Passwords go through
 * Cripto.XoftEncode with the configured "Keyword" before they are stored or compared, and login
 * builds an encoded cookie object that GetCookie and GetJsonCookie later decode back to a user id.
 * A user's current category is the RelUsuarioAssociado or RelUsuarioNaoAssociado row whose DataFim
 * is null; changing it closes that row and opens a new one linked to the current year's UsuarioAno
 * and regional. Most methods report problems through UError messages and the shared Validator
 * field instead of throwing, so callers must check UError after calling them.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SgunModels.Models;
using TNValidate;
using Febrasgo;
using System.Net;
using System.Xml;
using Business.Repositories;
using Data.Entities.Global;

namespace Business
{
    /// <summary>
    /// The soft-delete filter lives in this class's overrides, so any query started from GetAll,
    /// Include or Where here excludes deleted users, but queries started from base members called
    /// directly do not.
    /// </summary>
    public class RepUsuario : GenericRepository<Usuario>
    {
        /// <summary>
        /// Created once per repository instance and shared by every validation method. Its results
        /// build up across calls, and only ValidateEnderecoCobranca clears them, so a later
        /// validation on the same instance can still see earlier errors.
        /// </summary>
        private Validator Validator;
        public RepUsuario(SgunEntities context) : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Maps the external category to an AssociadoId with checkCategoryFebrasgo and changes the
        /// user only when no open RelUsuarioAssociado already has that id. ChangeUsuarioToSocio
        /// closes the current relation and opens a new one without carrying documents, and nothing
        /// is saved here, so the caller must call SaveChanges. The stored id can differ from tipoID
        /// because CreateRelacaoAssociado passes it through CorrigeCategoriaSocioResidente.
        /// </summary>
        public void updateCategoryFebrasgo(Associated userFebrasgo, Usuario user)
        {
            int tipoID = checkCategoryFebrasgo(userFebrasgo.category);
            var existTipoNaAssociado = user.RelUsuarioAssociado.Any(x => x.DataFim == null && x.AssociadoId == tipoID);
            if (!existTipoNaAssociado)
            {
                ChangeUsuarioToSocio(user, tipoID, false);
            }
        }
        /// <summary>
        /// Matching ignores case because of ToLower, but accents must match exactly. For example
        /// "Residente 3" becomes "residente 3" and yields 4, while any text not in the list yields
        /// 1. A null category throws NullReferenceException at ToLower.
        /// </summary>
        public int checkCategoryFebrasgo(string category)
        {
            var tipoID = 1;//default padrão
            switch (category.ToLower())
            {
                case "residente 1":
                    tipoID = 2;
                    break;
                case "residente 2":
                    tipoID = 3;
                    break;
                case "residente 3":
                    tipoID = 4;
                    break;
                case "residente 4":
                    tipoID = 5;
                    break;
                case "emérito":
                    tipoID = 7;
                    break;
                default:
                    tipoID = 1;
                    break;
            }
            return tipoID;
        }

        //ID DO EVENTO 18
        public string ConfirmaSocio(int inscricao)
        {
            string retorno = "";

            // Looks up the registration for event 18 and its user, then adds three scalar
            // subqueries cast to varchar: the open association id, the newest Cobranca with status
            // 3 described as 'Anuidade 2016', and any Brinde id. The association subquery expects
            // at most one open row per user, because SQL Server rejects a scalar subquery that
            // returns more than one value. FirstOrDefault yields null when the registration does
            // not exist or is not in event 18.
            BrindeDireito data = _context.Database.SqlQuery<BrindeDireito>(
            @"Select Cast(u.Login as varchar(max))
                , Cast(i.Id as varchar(max)) as Inscricao,
                Cast((Select a.Id From RelUsuarioAssociado as a 
                Where a.DataFim is null and a.UsuarioId = u.Id) as varchar(max)) as Associado
                ,Cast((Select top 1 c.Id From Cobranca as c, UsuarioCobranca as uc
                Where uc.Id = c.UsuarioCobrancaId and uc.LoginUsuario = u.Login
                and c.StatusCobranca = 3 and c.DescricaoCobranca = 'Anuidade 2016'
                Order By c.Id Desc) as varchar(max)) as Anuidade
                ,Cast((Select top 1 l.Id From Brinde as l
                Where u.Id = l.UsuarioId) as varchar(max)) as Brinde
                from Usuario as u, UsuarioEvento as ue, Inscricao as i
                Where 
                i.Id = @inscricao and ue.LoginUsuario = u.Login and ue.Id = i.UsuarioEventoId and i.EventoId = 18",
                new SqlParameter("@inscricao", inscricao)).FirstOrDefault();

            // Only the association and annuity columns decide the result, and the Brinde column is
            // not consulted. A missing row, a user with no open association, or no matching paid
            // charge all give "encaminhar".
            if (data != null && !string.IsNullOrEmpty(data.Associado) && !string.IsNullOrEmpty(data.Anuidade))
            {
                retorno = "liberado";
            }
            else
            {
                retorno = "encaminhar";
            }

            return retorno;
        }

        /// <summary>
        /// Both relation collections must be non-null, or the method returns false without looking
        /// at either one. An open associate relation is checked first, and if its AssociadoId is
        /// outside the list the result is false even when a non-associate relation would match. The
        /// non-associate check reads the NaoAssociado navigation's Id, so that navigation must be
        /// loaded or loadable.
        /// </summary>
        public static bool IsResidente(Usuario user)
        {
            if (user != null && user.RelUsuarioAssociado != null && user.RelUsuarioNaoAssociado != null)
            {
                var assoc = user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue);
                var nassoc = user.RelUsuarioNaoAssociado.FirstOrDefault(x => !x.DataFim.HasValue);

                if (assoc != null)
                {
                    return new[] {2, 3, 4, 5,18,19,20}.Contains(assoc.AssociadoId);
                }
                else if (nassoc != null)
                {
                    return new[] {3,13}.Contains(nassoc.NaoAssociado.Id);
                }
            }

            return false;
        }

        /// <summary>
        /// Both lists are the same except for 5, which only the default call accepts. For example,
        /// associadoId 5 returns true normally and false when exceptR4 is true, while 4 returns
        /// true either way.
        /// </summary>
        public bool IsAgregadoOrResidenteOrCorrespondente(int associadoId, bool exceptR4 = false)
        {
            if (exceptR4)
            {
                return associadoId == 17
                       || associadoId == 18
                       || associadoId == 19
                       || associadoId == 20
                       || associadoId == 23
                       || associadoId == 2
                       || associadoId == 3
                       || associadoId == 4
                       || associadoId == 21
                       || associadoId == 22;
            }
            
            return associadoId == 17 
                || associadoId == 18 
                || associadoId == 19
                || associadoId == 20 
                || associadoId == 23 
                || associadoId == 2 
                || associadoId == 3 
                || associadoId == 4
                || associadoId == 5
                || associadoId == 21 
                || associadoId == 22;
        }

        /// <summary>
        /// Looks only at the open relation, the one with no DataFim. A null RelUsuarioAssociado
        /// collection makes Enumerable.Any throw ArgumentNullException.
        /// </summary>
        public bool IsAssociado(Usuario usuario)
        {
            return usuario.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue);
        }

        /// <summary>
        /// Returns the open AssociadoId when the user is an associate, and otherwise the open
        /// NaoAssociadoId. If neither kind of relation is open, FirstOrDefault yields null and
        /// reading the id throws NullReferenceException.
        /// </summary>
        public int GetCategoriaAssociacao(Usuario usuario)
        {
            if (IsAssociado(usuario))
                return
                    usuario.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault()
                    .AssociadoId;

            return
                usuario.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault()
                .NaoAssociadoId;
        }

        /// <summary>
        /// Same choice as GetCategoriaAssociacao, but it reads Tipo through the Associado or
        /// NaoAssociado navigation, so that navigation must be loaded or lazily loadable.
        /// </summary>
        public string GetNomeCategoriaAssociacao(Usuario usuario)
        {
            if (IsAssociado(usuario))
                return
                    usuario.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault()
                    .Associado.Tipo;

            return
                usuario.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault()
                .NaoAssociado.Tipo;
        }
        
        
        public override IQueryable<Usuario> GetAll()
        {
            // Calls base.Where rather than this class's Where override, so the filter is applied
            // once and the override is not re-entered.
            return base.Where(x=> !x.IsDeleted);
        }

        public override IQueryable<Usuario> Include(params string[] properties)
        {
            // The deleted-row filter is added after the includes, so every caller of Include,
            // including most lookups below, gets only users that are not deleted.
            return base.Include(properties).Where(x => !x.IsDeleted);
        }
        
        public IQueryable<Usuario> GetAllIncluseDeleteds()
        {
            // The only entry point here that returns deleted users alongside live ones, through
            // the base GetAll.
            return base.GetAll();
        }

        public override IQueryable<Usuario> Where(Expression<Func<Usuario, bool>> where)
        {
            // The deleted-row filter comes first and the caller's predicate is added after it.
            // Both are composed into one query, so the filter cannot be bypassed by what the
            // predicate does.
            return base.Where(x => !x.IsDeleted).Where(where);
        }

        public IQueryable<Usuario> WhereIncluseDeleteds(Expression<Func<Usuario, bool>> where)
        {
            // Applies only the caller's predicate through the base Where, so users with IsDeleted
            // set can match.
            return base.Where(where);
        }

        /// <summary>
        /// The password is checked by GetUsuario against the encoded value. On success the cookie
        /// object is wrapped by UMessage.SendSuccess, and on failure or exception a message is
        /// added to UError and UMessage.SendErrors is returned instead.
        /// </summary>
        public string Login(string login, string senha)
        {
            try
            {
                string keyword = UAppSettings.GetSetting("Keyword");
                Usuario user = GetUsuario(login, senha, keyword);

                if (user != null)
                {
                    var retorno = SerializeUserSettingsCookie(user, keyword);
                    // Lazy loading is switched off only around SendSuccess, so nothing reached
                    // from the user during that call issues extra queries. If SendSuccess throws,
                    // the catch runs with lazy loading still off on this context.
                    _context.Configuration.LazyLoadingEnabled = false;
                    string result = UMessage.SendSuccess(retorno);
                    _context.Configuration.LazyLoadingEnabled = true;
                    return result;
                }
                else
                    UError.AddMessage("Login e/ou senha inválidos.");
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return UMessage.SendErrors();
        }

        /// <summary>
        /// Finds the user by login alone, with no password comparison, and then builds the same
        /// cookie object as Login. The keyword is read here only because
        /// SerializeUserSettingsCookie needs it to encode the guid.
        /// </summary>
        public string LoginOnlyByCpf(string login)
        {
            try
            {
                string keyword = UAppSettings.GetSetting("Keyword");
                Usuario user = GetUsuarioByLogin(login);
                if (user != null)
                {
                    _context.Configuration.LazyLoadingEnabled = false;
                    string result = UMessage.SendSuccess(SerializeUserSettingsCookie(user, keyword));
                    _context.Configuration.LazyLoadingEnabled = true;
                    return result;
                }
                else
                    UError.AddMessage("Login e/ou senha inválidos.");
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return UMessage.SendErrors();
        }

        /// <summary>
        /// When no include paths are passed, params yields an empty array and the default set below
        /// is used. Passing an explicit null array makes Any throw. Returns null when the id does
        /// not exist or the user is deleted.
        /// </summary>
        public Usuario GetUsuarioWithIncludes(int id, params string[] includes)
        {
            if (!includes.Any())
            {
                includes = new string[]
                {
                    "Enderecos", "Emails", "Telefones", "InstituicaoResidencia", "Formacoes",
                    "RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado", "EventosLiberados",
                    "Anuidades.Anuidade", "Anuidades.Cobranca.Pagamento.Recebivel",
                    "Cargos.Cargo"
                };
            }
            // FirstOrDefault runs after the soft-delete filter added by Include, so a deleted user
            // gives null rather than an exception.
            var retorno = Include(includes).FirstOrDefault(x => x.Id == id);
            return retorno;
        }

        public Usuario GetUsuarioById(int id)
        {
            // Uses the base First with a predicate. Whether it throws or returns null when nothing
            // matches depends on GenericRepository, so callers below dereference the result
            // directly.
            return First(x => x.Id == id);
        }

        public Usuario GetUsuarioByIdWithIncludesCobrancaAnuidade(int id)
        {
            string[] includes = new string[]
            {
                "Anuidades.Anuidade", "Anuidades.Cobranca.Pagamento.Recebivel"
            };
            // Queryable.First throws InvalidOperationException when no live user has this id,
            // unlike the login-based variant below, which returns null.
            return Include(includes).First(x => x.Id == id);
        }

        public Usuario GetUsuarioByLoginIdWithIncludesCobrancaAnuidade(string login)
        {
            string[] includes = new string[]
            {
                "Anuidades.Anuidade", "Anuidades.Cobranca.Pagamento.Recebivel"
            };
            // Same annuity and charge include paths as the id-based variant, but returns null when
            // the login is missing.
            return Include(includes).FirstOrDefault(x => x.Login == login);
        }

        public string GetLoginUsuarioById(int id)
        {
            // Projects only the Login column, so no entity is loaded. The result is null when the
            // id does not exist or the user is deleted.
            return Where(x => x.Id == id).Select(y => y.Login).FirstOrDefault();
        }

        public Usuario GetUsuarioByLoginWithIncludes(string login)
        {
            string[] includes = new string[]
            {
                "Emails", "Telefones", "Enderecos", "InstituicaoResidencia", "Formacoes", "RelUsuarioAssociado.Associado",
                "RelUsuarioNaoAssociado.NaoAssociado", "Anuidades.Anuidade", "Anuidades.Cobranca.Pagamento.Recebivel",
                "UsuarioAnos"
            };
            // Also used as the existence check by ValidateNewUser and ValidateLogin, so those
            // checks load the whole include set just to test for null.
            var retorno = Include(includes).FirstOrDefault(x => x.Login == login);
            return retorno;
        }

        public UsuarioInformacoesPublicasModel GetUsuarioInformacoesPublicas(int usuarioId)
        {
            string[] includes = new string[]
            {
                "Emails", "Enderecos", "Telefones"
            };

            // Only public contacts are copied into the model: public emails, public phones of Tipo
            // 3 and public addresses of Tipo "Comercial". A user with none of these gets empty
            // lists, and an unknown id gives null.
            return Include(includes).Where(x => x.Id == usuarioId).Select(x => new UsuarioInformacoesPublicasModel()
            {
                Emails = x.Emails.Where(y => y.IsPublic).Select(y => new EmailModel()
                {
                    Descricao = y.Descricao,
                    IsPublic = y.IsPublic
                }).ToList(),
                Telefones = x.Telefones.Where(y => y.IsPublic && y.Tipo == 3).Select(y => new TelefoneModel()
                {
                    Numero = y.Numero,
                    TelefoneDDD = y.TelefoneDDD,
                    TelefoneDDI = y.TelefoneDDI,
                    Tipo = y.Tipo,
                    IsPublic = y.IsPublic
                }).ToList(),
                Enderecos = x.Enderecos.Where(y => y.IsPublic && y.Tipo == "Comercial").Select(y => new EnderecoModel()
                {
                    Bairro = y.Bairro,
                    Cep = y.Cep,
                    Cidade = y.Cidade,
                    Complemento = y.Complemento,
                    Estado = y.Estado,
                    Logradouro = y.Logradouro,
                    Numero = y.Numero,
                    Pais = y.Pais,
                    Tipo = y.Tipo,
                    IsPublic = y.IsPublic
                }).ToList()
            }).FirstOrDefault();
        }
        
        public Usuario GetUsuarioByLogin(string login)
        {
            // Surrounding spaces are removed before matching, so " 123 " matches the login "123".
            // A null login throws NullReferenceException here.
            login = login.Trim();
            
            return First(x => x.Login == login);
        }

        /// <summary>
        /// Loads the user by trimmed login and fills Nome, NomeCracha, Crm, CrmUf and the
        /// residential city and state from the model, keeping the old value wherever the model
        /// field is null. It may also change the association through the usuario domain and then
        /// saves. A user with no "Residencial" address makes address null, and the assignment to
        /// Cidade then throws.
        /// </summary>
        public Usuario UpdateUsuarioParaCredencial(UnitOfWork unit, string login, EventoCredencialModel model)
        {
            login = login.Trim();
            var user = First(x => x.Login == login);
            var address = user.Enderecos.FirstOrDefault(x => x.Tipo.Equals("Residencial"));

            user.Nome = model.Nome ?? user.Nome;
            user.NomeCracha = model.NomeCracha ?? user.NomeCracha;
            user.Crm = model.Crm ?? user.Crm;
            user.CrmUf = model.CrmUf ?? user.CrmUf;
            address.Cidade = model.Cidade ?? address.Cidade;
            address.Estado = model.Estado ?? address.Estado;

            // The association update is skipped only when Associacao is 2 and CategoriaId is 16,
            // 17 or 19. For example, Associacao 2 with CategoriaId 17 keeps the current category,
            // while Associacao 2 with CategoriaId 5 updates it as a non-associate.
            if (model.Associacao != 2 ||
                !(model.CategoriaId == 16 ||
                  model.CategoriaId == 17 ||
                  model.CategoriaId == 19))
            {
                // Any Associacao value other than 1 is passed on as not associated.
                var ehAssociado = model.Associacao == 1 ? true : false;
                string loginOperador = "";

                if (model.Operador != null)
                {
                    // The operator's login is resolved from model.Operador.IdUsuario. This First
                    // runs through the base lookup, and when no operator is given an empty login
                    // is passed on.
                    loginOperador = this.First(x => x.Id == model.Operador.IdUsuario).Login;
                }
                
                unit.GetUsuarioDomain().UpdateUsuarioAssociacao(unit, user.Id, ehAssociado, model.CategoriaId,
                    "", true, loginOperador);
            }

            Update(user);
            SaveChanges();
            return user;
        }

        public IQueryable<Usuario> GetUsuariosByCpf(string term, int registers)
        {
            if (!string.IsNullOrEmpty(term))
            {
                // Matches the term anywhere in Login using PATINDEX with % on both sides, so % or
                // _ in the term act as SQL wildcards. Take comes before the includes and there is
                // no OrderBy, so which rows fall inside the limit is up to the database. An empty
                // term returns null, not an empty query.
                var result = Where(x => SqlFunctions.PatIndex("%" + term + "%", x.Login) > 0).Take(registers)
                    .Include("Emails")
                    .Include("Telefones")
                    .Include("Enderecos")
                    .Include("InstituicaoResidencia")
                    .Include("Formacoes")
                    .Include("RelUsuarioAssociado.Associado")
                    .Include("RelUsuarioNaoAssociado.NaoAssociado")
                    .Include("Anuidades.Anuidade")
                    .Include("Anuidades.Cobranca.Pagamento.Recebivel");
                return result;
            }

            return null;
        }

        public IQueryable<Usuario> GetUsuariosInscritoByCpf(string term, int registers, IQueryable<Inscricao> inscricao)
        {
            if (!string.IsNullOrEmpty(term))
            {
                // A query over the registrations, not a list, so its logins are folded into the
                // user query as a subquery when this is executed.
                IQueryable<string> loginUsuario = inscricao.Select(x => x.UsuarioEvento.LoginUsuario);

                // Keeps only users registered through the given Inscricao query and then applies
                // the same login substring search and limit as GetUsuariosByCpf.
                var result = Where(x => loginUsuario.Contains(x.Login)).Where(x =>
                        SqlFunctions.PatIndex("%" + term + "%", x.Login) > 0)
                    .Take(registers)
                    .Include("Emails")
                    .Include("Telefones")
                    .Include("Enderecos")
                    .Include("InstituicaoResidencia")
                    .Include("Formacoes")
                    .Include("RelUsuarioAssociado.Associado")
                    .Include("RelUsuarioNaoAssociado.NaoAssociado")
                    .Include("Anuidades.Anuidade")
                    .Include("Anuidades.Cobranca.Pagamento.Recebivel");

                return result;
            }

            return null;
        }

        public IQueryable<Usuario> GetUsuariosByName(string term, int registers)
        {
            if (!string.IsNullOrEmpty(term))
            {
                // The pattern comes from the PrepareSearch extension and is matched against Nome
                // with PATINDEX. An empty term returns null.
                var pesquisa = term.PrepareSearch(true);

                var result =
                    Where(x => SqlFunctions.PatIndex(pesquisa, x.Nome) > 0).Take(registers)
                        .Include("Emails")
                        .Include("Telefones")
                        .Include("Enderecos")
                        .Include("InstituicaoResidencia")
                        .Include("Formacoes")
                        .Include("RelUsuarioAssociado.Associado")
                        .Include("RelUsuarioNaoAssociado.NaoAssociado")
                        .Include("Anuidades.Anuidade")
                        .Include("Anuidades.Cobranca.Pagamento.Recebivel");

                return result;
            }

            return null;
        }

        public IQueryable<Usuario> GetUsuarioInscritoByName(string term, int registers, IQueryable<Inscricao> inscricao)
        {
            if (!string.IsNullOrEmpty(term))
            {
                // Same name pattern as GetUsuariosByName, restricted to logins found in the given
                // registrations.
                var pesquisa = term.PrepareSearch(true);

                IQueryable<string> loginUsuario = inscricao.Select(x => x.UsuarioEvento.LoginUsuario);

                var result =
                    Where(x => loginUsuario.Contains(x.Login)).Where(x => SqlFunctions.PatIndex(pesquisa, x.Nome) > 0)
                        .Take(registers)
                        .Include("Emails")
                        .Include("Telefones")
                        .Include("Enderecos")
                        .Include("InstituicaoResidencia")
                        .Include("Formacoes")
                        .Include("RelUsuarioAssociado.Associado")
                        .Include("RelUsuarioNaoAssociado.NaoAssociado")
                        .Include("Anuidades.Anuidade")
                        .Include("Anuidades.Cobranca.Pagamento.Recebivel");

                return result;
            }

            return null;
        }

        public Usuario GetUsuarioByName(string name)
        {
            // Compares trimmed, lower-cased names on both sides, so only whole names match,
            // ignoring case and outer spaces. A null name throws here.
            name = name.ToLower().Trim();
            return First(x => x.Nome.Trim().ToLower() == name);
        }

        public Usuario GetUsuarioWithAnuidades(string login, string password, string keyword = "")
        {
            // The first query only tests whether the login exists. The password is encoded only
            // after that test succeeds.
            var user = Include("EventosLiberados", "Emails", "Telefones", "InstituicaoResidencia", "Enderecos", "Formacoes",
                    "RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado",
                    "Anuidades.Cobranca.Pagamento.Recebivel", "Anuidades.Anuidade")
                .Where(x => x.Login == login);

            if (user.Any())
            {
                if (keyword == "")
                {
                    keyword = UAppSettings.GetSetting("Keyword");
                }

                // An empty keyword falls back to the "Keyword" setting, so the password must be
                // encoded with the same key that was used when it was stored for the comparison
                // below to match.
                string pass = Cripto.XoftEncode(password, keyword);

                // Compares the encoded form with the stored Senha. SingleOrDefault gives null on a
                // wrong password and throws if two live users share this login and encoded
                // password.
                return user.SingleOrDefault(x => x.Senha == pass);
            }
            return null;
        }

        public Usuario GetUsuario(string login, string password, string keyword = "")
        {
            // Same two-step check as GetUsuarioWithAnuidades but with fewer includes. Login and
            // the four-argument ChangePassword rely on it to verify a password, returning null for
            // an unknown login or a wrong password.
            var user = Include("Emails", "Telefones", "Enderecos", "Formacoes", "InstituicaoResidencia",
                    "RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado")
                .Where(x => x.Login == login);
            
            if (user.Any())
            {
                if (keyword == "")
                {
                    keyword = UAppSettings.GetSetting("Keyword");
                }

                string pass = Cripto.XoftEncode(password, keyword);
                
                return user.SingleOrDefault(x => x.Senha == pass);
            }
            return null;
        }

        /// <summary>
        /// Non-residents must give institution, state and city, while residents, as decided by
        /// IsResidente, may save blank values. IsResidente returns false for a null user, so a null
        /// user with blank fields gets the field message, and with all fields filled gets the
        /// not-found message.
        /// </summary>
        public void SaveResidencia(Usuario user, string instituicao, string estado,
            string cidade)
        {
            if (!IsResidente(user))
            {
                if (string.IsNullOrWhiteSpace(instituicao) || string.IsNullOrWhiteSpace(estado) ||
                    string.IsNullOrWhiteSpace(cidade))
                {
                    UError.AddMessage(
                        "Occoreu um erro ao tentar salvar seus dados de residência, preencha corretamente o Nome da Instituição, Estado e Cidade e tente novamente.");
                    return;
                }
            }

            if (user != null)
            {
                // Reuses the existing InstituicaoResidencia when there is one, so its fields are
                // overwritten in place rather than a second row being created.
                var residencia = user.InstituicaoResidencia ?? new InstituicaoResidencia();
                residencia.Nome = instituicao;
                residencia.Estado = estado;
                residencia.Cidade = cidade;

                user.InstituicaoResidencia = residencia;
                Update(user);
                SaveChanges();
                return;
            }

            UError.AddMessage("O usuário informado não foi localizado.");
        }

        /// <summary>
        /// Returns true when errors exist, so true means the billing address is invalid. Only the
        /// first address marked DeCobranca is checked, and a user with none gets the
        /// invalid-address message.
        /// </summary>
        public bool ValidateEnderecoCobranca(Usuario usuarioCobranca)
        {
            if (usuarioCobranca == null)
            {
                UError.AddMessage("O usuário é inválido.");
            }

            var endereco = usuarioCobranca.Enderecos.FirstOrDefault(x => x.DeCobranca);

            if (endereco != null)
            {
                Validator.That(endereco.Logradouro, "Logradouro").Not().IsEmpty("O logradouro do usuário é obrigatório.");
                Validator.That(endereco.Numero, "NumeroLogradouro").Not().IsEmpty(
                    "O número do logradouro do usuário é obrigatório.");
                Validator.That(endereco.Cep, "Cep").Not().IsEmpty("O Cep do usuário é obrigatório.");
                Validator.That(endereco.Cidade, "Cidade").Not().IsEmpty("A cidade do usuário é obrigatório.");
                Validator.That(endereco.Estado, "Estado").Not().IsEmpty("O UF do usuário é obrigatório.");
            }
            else
            {
                UError.AddMessage("O endereço de cobrança do usuário é inválido.");
            }

            // Copies the Validator's messages into UError and then clears the Validator, the only
            // place in this class that resets it. The result is whatever UError.HasErrors reports
            // after that.
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
                Validator.Clear();
            }

            return UError.HasErrors();
        }

        public List<Usuario> GetUsuariosForGenerateAnuidade()
        {
            // Returns every live user that has an open associate relation and AnuidadePaga set,
            // loaded with relations and annuities and materialised in one list.
            var retval = Include("RelUsuarioAssociado", "Anuidades").Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null) && x.AnuidadePaga == true).ToList();

            return retval;
        }

        /// <summary>
        /// Associacao "T" returns all live users with no includes, "S" filters on open associate
        /// relations, and any other value filters on open non-associate relations. TipoAssociacaoId
        /// "T" means any category; otherwise it must be numeric, or Convert.ToInt32 throws
        /// FormatException. For example, Associacao "S" with TipoAssociacaoId "3" returns users
        /// with an open RelUsuarioAssociado of AssociadoId 3.
        /// </summary>
        public List<Usuario> GetListUsuario(FiltroExportarUsuarioModel filtro)
        {
            int tipoAssociacaoId = filtro.TipoAssociacaoId != "T" ? Convert.ToInt32(filtro.TipoAssociacaoId) : 0;
            var retval =
                (filtro.Associacao.Equals("T")
                    ? this.GetAll()
                    : Include("Associado", "NaoAssociado", "RelUsuarioAssociado.Associado",
                            "RelUsuarioNaoAssociado.NaoAssociado")
                        .Where(
                            x =>
                                filtro.Associacao.Equals("S")
                                    ? x.RelUsuarioAssociado.Any(
                                        y =>
                                            y.DataFim == null && (y.AssociadoId == tipoAssociacaoId ||
                                                                  filtro.TipoAssociacaoId == "T"))
                                    : x.RelUsuarioNaoAssociado.Any(
                                        y =>
                                            y.DataFim == null && (y.NaoAssociadoId == tipoAssociacaoId ||
                                                                  filtro.TipoAssociacaoId == "T")))).ToList();

            return retval;
        }

        /// <summary>
        /// Each filter that is present narrows the query, and a null filter returns every live
        /// user. The query is not executed here.
        /// </summary>
        public IQueryable<Usuario> GetListUsuario(UsuarioFiltroModel filtro)
        {
            var query = GetAll();

            if (filtro == null)
            {
                return query;
            }

            if (filtro.Ids != null && filtro.Ids.Any())
            {
                // The ids are copied to a local list so the provider can turn Contains into an IN
                // list.
                var ids = filtro.Ids;
                query = query.Where(x => ids.Contains(x.Id));
            }

            var associados = (filtro.CategoriaAssociados ?? new List<AssociadoModel>()).Select(x => x.Id).ToList();
            var naoAssociados = (filtro.CategoriaNaoAssociados ?? new List<NaoAssociadoModel>()).Select(x => x.Id).ToList();
            // Associate and non-associate categories are combined with OR, so a user matches
            // through either open relation. For example, Associados [1] with no non-associate ids
            // returns users whose open associate relation is 1, because Contains on the empty list
            // is always false.
            if (associados.Any() || naoAssociados.Any())
            {
                query = query.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && associados.Contains(y.AssociadoId)) ||
                                         x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && naoAssociados.Contains(y.NaoAssociadoId)));
            }

            var regionais = (filtro.Regionais ?? new List<RegionalModel>()).Select(x => x.Id).ToList();
            if (regionais.Any())
            {
                // Compares the user's own Regional column, not the yearly UsuarioAno regional used
                // elsewhere in this class.
                query = query.Where(x => regionais.Contains(x.Regional));
            }

            if (!string.IsNullOrWhiteSpace(filtro.Busca))
            {
                // Busca is lower-cased on both sides and matched as a substring of Nome or Login.
                var busca = filtro.Busca.Trim().ToLower();
                query = query.Where(x => x.Nome.ToLower().Contains(busca) || x.Login.ToLower().Contains(busca));
            }

            return query;
        }

        public IQueryable<Usuario> GetUsuarioByOutraFederada(int ano)
        {
            // Looks at UsuarioAno rows of the given year linked to associate category 17 or
            // non-associate category 2, regardless of the user's current open relation.
            return Where(x => x.UsuarioAnos.Any(y => y.Ano == ano &&
                                                     ((y.RelUsuarioAssociado != null && y.RelUsuarioAssociado.AssociadoId == 17) ||
                                                      (y.RelUsuarioNaoAssociado != null && y.RelUsuarioNaoAssociado.NaoAssociadoId == 2))));
        }

        public string GetNameGroupById(int id)
        {
            // Despite the name, this reads the Nome of the user with this id, and returns null
            // when there is none.
            return Where(x => x.Id == id).Select(x => x.Nome).FirstOrDefault();
        }

        public IQueryable<Usuario> GetDictionariesDepartamentosUsuarios()
        {
            // Keeps users that have at least one GuUsuario row, with their addresses loaded.
            return Include("Enderecos").Where(x => _context.GuUsuario.Any(g => g.UsuarioId == x.Id));
        }

        public IQueryable<Usuario> GetAdministradoresCupomAll(int eventoId, string loginResponsavel, bool responsavelChecked)
        {
            // eventoId 0 accepts a coupon from any event. When responsavelChecked is true, only
            // the user with loginResponsavel is kept.
            return Include("Enderecos").Where(x => x.Cupoms.Any(c => eventoId == 0 || c.EventoId == eventoId) && (!responsavelChecked || x.Login == loginResponsavel));
        }

        public IQueryable<Usuario> GetQueryByFilter(TipoAssociacao tipoAssociacao,
            int categoriaAssociacao, int regional, string busca, int lastAnnuityYear, bool? inativo)
        {
            // Switches off automatic change detection on the shared context and does not turn it
            // back on, so later SaveChanges calls through this context run with that setting.
            _context.Configuration.AutoDetectChangesEnabled = false;
            var queryUser = GetAll();

            // A non-null inativo keeps users for whom "has a paid annuity for lastAnnuityYear"
            // equals inativo, so true keeps those who paid and false keeps those who did not.
            if (inativo != null)
            {
                queryUser = queryUser.Where(
                    x =>
                        x.Anuidades.Any(y => y.Anuidade.AnoAnuidade == lastAnnuityYear &&
                                             y.Cobranca.StatusCobranca == StatusCobranca.Pago) == inativo);
            }

            // Associates must have an open associate relation, of the given category when
            // categoriaAssociacao is above 0, and also a paid annuity for lastAnnuityYear.
            if (tipoAssociacao == TipoAssociacao.Associado)
            {
                queryUser = categoriaAssociacao > 0
                    ? queryUser.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null &&
                                                                          y.AssociadoId == categoriaAssociacao) &&
                                           x.Anuidades.Any(
                                               a =>
                                                   (a.Anuidade.AnoAnuidade == lastAnnuityYear &&
                                                    a.Cobranca.StatusCobranca == StatusCobranca.Pago)))
                    : queryUser.Where(
                        x => x.RelUsuarioAssociado
                            .Any(y => y.DataFim == null) && x.Anuidades
                            .Any(
                                a =>
                                    (a.Anuidade.AnoAnuidade == lastAnnuityYear &&
                                     a.Cobranca
                                         .StatusCobranca ==
                                     StatusCobranca
                                         .Pago)))
                    ;
            }
            else if (tipoAssociacao == TipoAssociacao.NaoAssociado)
            {
                // Categories 7 and 13 also bring in associates of the listed categories who have
                // not paid for lastAnnuityYear. For example, with categoria 13 a user whose open
                // associate relation is 3 and who has no paid annuity for that year is included.
                var categoriasResidencia = new int[] { };

                if (categoriaAssociacao == 7)
                {
                    categoriasResidencia = new int[] {1};
                }
                else if (categoriaAssociacao == 13)
                {
                    categoriasResidencia = new int[]
                    {
                        2, 3, 4
                    };
                }

                // With categoriaAssociacao 0, the query keeps any open non-associate, or any open
                // associate without a paid annuity for lastAnnuityYear. Other TipoAssociacao
                // values skip category filtering altogether.
                queryUser = categoriaAssociacao > 0
                    ? (
                        categoriasResidencia.Any()
                            ? queryUser.Where(
                                x => (x.RelUsuarioNaoAssociado.Any(
                                    y => y.DataFim == null && y.NaoAssociadoId == categoriaAssociacao) ||
                                      (x.RelUsuarioAssociado.Any(
                                          y =>
                                              y.DataFim == null &&
                                              categoriasResidencia.Contains(y.AssociadoId)) &&
                                      x.Anuidades.All(
                                          a =>
                                              !(a.Anuidade.AnoAnuidade == lastAnnuityYear &&
                                                a.Cobranca.StatusCobranca ==
                                                StatusCobranca
                                                    .Pago)))))
                            : queryUser.Where(
                                x => x.RelUsuarioNaoAssociado.Any(
                                    y => y.DataFim == null && y.NaoAssociadoId == categoriaAssociacao))
                    )
                    : queryUser.Where(
                        x => x.RelUsuarioNaoAssociado.Any(
                            y => y.DataFim == null) || (
                                                           x.RelUsuarioAssociado.Any(
                                                               y => y.DataFim == null) &&
                                                           x.Anuidades.All(
                                                               a =>
                                                                   (a.Anuidade.AnoAnuidade !=
                                                                    lastAnnuityYear ||
                                                                    a.Cobranca.StatusCobranca !=
                                                                    StatusCobranca
                                                                        .Pago))));
            }
            
            if (!string.IsNullOrEmpty(busca))
            {
                var pesquisa = busca.PrepareSearch(true);

                var firstQuery = queryUser;
                // The first pass matches the whole prepared phrase against Nome, Rg, Login or
                // Sexo.
                queryUser =
                    firstQuery.Where(
                        x =>
                            SqlFunctions.PatIndex(pesquisa, x.Nome) > 0 ||
                            SqlFunctions.PatIndex(pesquisa, x.Rg) > 0 ||
                            SqlFunctions.PatIndex(pesquisa, x.Login) > 0 ||
                            SqlFunctions.PatIndex(pesquisa, x.Sexo) > 0);
                string[] parts = busca.Split(' ');

                // For several words, users from the pre-search set that the phrase missed are
                // appended when every word matches at least one of the fields. For example, "alfa
                // beta" also finds a user whose Nome contains "alfa" and whose Login contains
                // "beta". Except removes duplicates before Concat.
                if (parts.Length > 1)
                {
                    parts = parts.Select(x => x.PrepareSearch(true)).ToArray();
                    queryUser = queryUser.Concat(firstQuery
                        .Except(queryUser)
                        .Where(x =>
                            parts.All(p => SqlFunctions.PatIndex(p, x.Nome) > 0 ||
                                           SqlFunctions.PatIndex(p, x.Rg) > 0 ||
                                           SqlFunctions.PatIndex(p, x.Login) > 0 ||
                                           SqlFunctions.PatIndex(p, x.Sexo) > 0)));
                }
            }

            if (regional > 0)
            {
                // Cities assigned to the chosen regional come from RepCidadeRegional on the same
                // context, so they stay a subquery.
                var repCidade = new RepCidadeRegional(_context);
                var cidades =
                    repCidade
                        .Where(x => x.RegionalId == regional)
                        .Select(x => x.Cidade);

                // A missing RegionalPadrao setting becomes 0, which never equals a regional above
                // 0. A non-numeric setting throws FormatException.
                int regionalDefActive = Convert.ToInt32(UAppSettings.GetSetting("RegionalPadrao") ?? "0");
                
                // For the default regional, residential cities that belong to no other regional
                // also count. For any other regional, only its own cities count. Users without a
                // "Residencial" address never pass this filter.
                if (regional == regionalDefActive)
                {
                    var outrasCidades =
                        repCidade
                            .Where(x => x.RegionalId != regional)
                            .Select(x => x.Cidade);
                    
                    queryUser = queryUser.Where(a => a.Enderecos.Any(
                        y =>
                            y.Tipo == "Residencial" &&
                            (cidades.Contains(y.Cidade) || !outrasCidades.Contains(y.Cidade)))
                       
                    );
                }
                else
                {
                    queryUser = queryUser.Where(a => a.Enderecos.Any(
                        y =>
                            y.Tipo == "Residencial" &&
                            (cidades.Contains(y.Cidade))
                    ));
                }
            }

            return queryUser;
        }

        public List<Usuario> GetUserByAutocomplete(string term, int registers)
        {
            var query = GetAll();
            // Starts from every live user. The narrower variants below change only the starting
            // query.
            return GetUsuariosByAutoComplete(query, term, registers);
        }

        public List<Usuario> GetUserSocioByAutocomplete(string term, int registers)
        {
            // Only users with an open associate relation are offered.
            var query = Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null));
            return GetUsuariosByAutoComplete(query, term, registers);
        }

        public List<Usuario> GetPatrocinadorByAutocomplete(string term, int registers)
        {
            // Only users with an open non-associate relation of category 9 are offered.
            var query = Where(x => x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && y.NaoAssociadoId == 9));
            return GetUsuariosByAutoComplete(query, term, registers);
        }

        public List<Usuario> GetFornecedorByAutocomplete(string term, int registers)
        {
            // Only users with an open non-associate relation of category 8 are offered.
            var query = Where(x => x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && y.NaoAssociadoId == 8));
            return GetUsuariosByAutoComplete(query, term, registers);
        }
        public List<Usuario> GetResponsavelByAutocomplete(string term, int registers)
        {
            var query = Where(x => x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && y.NaoAssociadoId == 21));
            // Only users with an open non-associate relation of category 21 are offered.
            return GetUsuariosByAutoComplete(query, term, registers);
        }

        /// <summary>
        /// Matches the prepared term against Login or Nome and, for terms with several words,
        /// appends users from the starting query that match every word in either field. An empty
        /// term skips matching, so the first registers rows of the query are returned. The limit is
        /// applied once, after the two passes are joined.
        /// </summary>
        public List<Usuario> GetUsuariosByAutoComplete(IQueryable<Usuario> query, string term, int registers)
        {
            IQueryable<Usuario> result = query;

            if (!string.IsNullOrEmpty(term))
            {
                var pesquisa = term.PrepareSearch(true);

                result = query.Where(x =>
                    SqlFunctions.PatIndex(pesquisa, x.Login) > 0 ||
                    SqlFunctions.PatIndex(pesquisa, x.Nome) > 0);

                string[] parts = term.Split(' ');
                if (parts.Length > 1)
                {
                    parts = parts.Select(x => x.PrepareSearch(true)).ToArray();

                    result = result.Concat(query
                        .Except(result)
                        .Where(x =>
                            parts.All(p => SqlFunctions.PatIndex(p, x.Login) > 0 ||
                                           SqlFunctions.PatIndex(p, x.Nome) > 0)));
                }
            }

            var retorno = result.Take(registers).ToList();
            return retorno;
        }

        public List<Usuario> GetUserByAutocompleteWithEmail(string term, int registers)
        {
            IQueryable<Usuario> result;
            if (string.IsNullOrEmpty(term))
            {
                // With no term, every live user is a candidate and the limit is taken after
                // ordering by name.
                result = Include("Emails");
            }
            else
            {
                var pesquisa = term.PrepareSearch(true);

                var query = Include("Emails");
                // Emails are matched lower-cased, so a pattern from PrepareSearch still finds
                // mixed-case addresses.
                result =
                    query.Where(
                        x =>
                            SqlFunctions.PatIndex(pesquisa, x.Login) > 0 ||
                            SqlFunctions.PatIndex(pesquisa, x.Nome) > 0 || (
                                x.Emails.Any(
                                        y => SqlFunctions.PatIndex(pesquisa, y.Descricao.ToLower()) > 0)
                            ));

                string[] parts = term.Split(' ');
                if (parts.Length > 1)
                {
                    parts = parts.Select(x => x.PrepareSearch(true)).ToArray();

                    // The per-word pass lower-cases Login, Nome and each email before matching and
                    // adds only users the first pass missed.
                    result = result.Concat(query
                        .Except(result)
                        .Where(x =>
                            parts.All(p => SqlFunctions.PatIndex(p, x.Login.ToLower()) > 0 ||
                                           SqlFunctions.PatIndex(p, x.Nome.ToLower()) > 0 || (
                                               x.Emails.Any(
                                                   y => SqlFunctions.PatIndex(p, y.Descricao.ToLower()) > 0)))));
                }
            }

            // Ordering by Nome happens before Take, so the limit keeps the first registers users
            // by name across both passes.
            return result.OrderBy(x => x.Nome).Take(registers).ToList();
        }

        public Usuario GetUsuarioLogged(string json_cookie)
        {
            // Decodes the cookie JSON to a CookieUser id. Malformed JSON or missing keys throw
            // before any query runs.
            CookieUser user = GetJsonCookie(json_cookie);

            // Loads the full profile, including annuities, beneficiaries and yearly rows. The
            // result is null when the id no longer matches a live user.
            return Include("Telefones", "Emails", "Formacoes", "InstituicaoResidencia", "Enderecos", "Anuidades",
                "RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado", "EventosLiberados",
                "Anuidades.Anuidade", "Anuidades.BeneficiariosBoletoAnuidade.BeneficiarioBoleto",
                "Anuidades.Cobranca.Pagamento.Recebivel", "UsuarioAnos")
                .FirstOrDefault(x => x.Id == user.Id);
        }

        /// <summary>
        /// Sets the encoded password without checking the old one and relies on the user being
        /// tracked by this context, since only SaveChanges is called. Any exception is returned as
        /// an error message instead of being thrown.
        /// </summary>
        public string ChangePassword(Usuario user, string newpass)
        {
            try
            {
                string keyword =
                    UAppSettings.GetSetting("Keyword");
                user.Senha = Cripto.XoftEncode(newpass, keyword);
                user.DataAlteracao = DateTime.Now;
                SaveChanges();

                return UMessage.SendSuccess("Senha alterada com sucesso.");
            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }

        public void RemoveAllEnderecos(int id)
        {
            var user = GetUsuarioById(id);
            // Empties the loaded Enderecos collection and saves. The user comes from
            // GetUsuarioById, so its addresses must be loaded or lazily loadable.
            user.Enderecos.Clear();
            SaveChanges();
        }

        /// <summary>
        /// For non-admins, the current password is verified by reloading the user through
        /// GetUsuario, and the save then goes through that reloaded instance. A wrong password
        /// gives "Senha atual inválida.". Admins skip verification and change the passed user
        /// directly.
        /// </summary>
        public string ChangePassword(Usuario user, string password, string newpass, bool isAdmin)
        {
            try
            {
                if (user == null || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(newpass))
                {
                    UMessage.SendMessage("Não podem haver campos em branco na alteração de senha.",
                        UMessageType.Fault);
                }

                var keyword = UAppSettings.GetSetting("Keyword");

                if (!isAdmin && !string.IsNullOrEmpty(password))
                {
                    user = GetUsuario(user.Login, password, keyword);
                }

                if (user == null && !isAdmin)
                {
                    return UMessage.SendMessage("Senha atual inválida.", UMessageType.Fault);
                }

                user.Senha = Cripto.XoftEncode(newpass, keyword);
                user.DataAlteracao = DateTime.Now;
                SaveChanges();

                return UMessage.SendSuccess("Senha alterada com sucesso.");
            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }

        public Usuario GetUserByCode(string code)
        {
            // The code is decoded with the "Keyword" app setting and split on '|'. The last
            // segment must be the numeric user id; for example, decoded text "x|42" loads user 42.
            // A non-numeric last segment throws FormatException.
            var decodeCode = Cripto.XoftDecode(code, ConfigurationManager.AppSettings["Keyword"]).Split('|');
            var id = Convert.ToInt32(decodeCode.Last());
            return GetUsuarioById(id);
        }

        /// <summary>
        /// Runs IsInvalid first and stops if it reports errors. It then checks that the login
        /// length is 11 or 14 and stops if the Validator holds errors. A new login is encoded and
        /// added; an existing one gets the duplicate message. SaveChanges is not called here.
        /// Exceptions become UError messages.
        /// </summary>
        public void SaveNewValidUser(Usuario user)
        {
            try
            {
                if (IsInvalid(user))
                {
                    return;
                }

                var login = user.Login;

                if (login.Length != 11 && login.Length != 14)
                {
                    UError.AddMessage(
                        "O Campo Usuário deve conter somente números, sendo 11 caracteres para Cpf ou 14 caracteres para Cnpj.");
                }

                if (Validator.HasErrors())
                {
                    return;
                }

                if (!Any(x => x.Login == login))
                {
                    string keyword = UAppSettings.GetSetting("Keyword");
                    string pass = Cripto.XoftEncode(user.Senha, keyword);
                    user.Senha = pass;
                    user.Atualizado = true;

                    // The first address, when there is one, becomes the billing address, which
                    // ValidateEnderecoCobranca later looks for.
                    if (user.Enderecos.Count > 0)
                    {
                        user.Enderecos[0].DeCobranca = true;
                    }

                    Add(user);
                    UMessage.SendSuccess("Usuário cadastrado com sucesso");
                }
                else
                {
                    UError.AddMessage(
                        "Já existe um usuário cadastrado no sistema com o CPF, CNPJ ou Passaporte informado, se o número informado pertence a você, acesse a página para recuperação de senha. Caso contrário, informe outro número no campo \"usuário\" e tente novamente.");
                }
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Login must be 11 to 14 characters, and Senha, Nome and Sexo must not be empty. Validator
        /// messages are copied to UError but the Validator is not cleared here, so they stay for
        /// the next validation on this instance. The result is UError.HasErrors, so true means
        /// invalid.
        /// </summary>
        public override bool IsInvalid(Usuario user)
        {
            Validator.That(user.Login, "Login").Not().IsEmpty("CPF, CNPJ ou Passaporte do usuário é obrigatório.")
                .HasALengthBetween(11, 14, "O campo Usuário deve ter 11 números para Cpf ou 14 números para Cnpj.");
            Validator.That(user.Senha, "Senha").Not().IsEmpty("A senha do usuário é obrigatório.");
            Validator.That(user.Nome, "Nome").Not().IsEmpty("O nome do usuário é obrigatório.");
            Validator.That(user.Sexo, "Sexo").Not().IsEmpty("O sexo do usuário é obrigatório.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Builds and saves a user from the quick registration model and returns null when nothing
        /// was created. Cpf becomes the login, the single residential billing address uses
        /// placeholder text, and DataNascimento is set to today. Check UError for the reason.
        /// </summary>
        public Usuario Add(NovoUsuarioSGE usuario, string Senha = "")
        {
            Usuario retval = null;
            try
            {
                if (string.IsNullOrWhiteSpace(usuario.Cpf) || string.IsNullOrWhiteSpace(usuario.Nome))
                {
                    UError.AddMessage("O Nome e o Cpf do usuário devem ser preenchidos!");
                }
                else if (!Where(x => x.Login == usuario.Cpf).Any())
                {
                    retval = new Usuario()
                    {
                        Login = usuario.Cpf,
                        Nome = usuario.Nome.Trim(),
                        NomeCracha = usuario.NomeCracha.Trim(),
                        Crm = usuario.Crm,
                        CrmUf = usuario.CrmUf,
                        Enderecos = new List<Endereco>()
                        {
                            new Endereco()
                            {
                                // Only city and state come from the model. The other address
                                // fields get placeholder text, which satisfies the non-empty
                                // checks in ValidateEnderecoCobranca.
                                Cidade = usuario.Cidade,
                                Estado = usuario.Estado,
                                DeCobranca = true,
                                Tipo = "Residencial",
                                Bairro = "Inscrição no Local do Evento",
                                Cep = "Inscrição no Local do Evento",
                                Logradouro = "Inscrição no Local do Evento",
                                Numero = "Inscrição no Local do Evento",
                            }
                        },
                        RelUsuarioAssociado = new List<RelUsuarioAssociado>(),
                        RelUsuarioNaoAssociado = new List<RelUsuarioNaoAssociado>(),
                        DataInclusao = DateTime.Now,
                        DataAlteracao = DateTime.Now,
                        DataNascimento = DateTime.Now.Date,
                    };

                    // TipoId 1 opens an associate relation and 2 opens a non-associate relation,
                    // both using CategoriaUsuarioId. Here the id is stored as given, without
                    // CorrigeCategoriaSocioResidente.
                    if (usuario.TipoId == 1)
                    {
                        retval.RelUsuarioAssociado.Add(new RelUsuarioAssociado
                        {
                            AssociadoId = usuario.CategoriaUsuarioId,
                            DataIni =  DateTime.Now
                        });
                    }
                    else if(usuario.TipoId == 2)
                    {
                        retval.RelUsuarioNaoAssociado.Add(new RelUsuarioNaoAssociado
                        {
                            NaoAssociadoId = usuario.CategoriaUsuarioId,
                            DataIni = DateTime.Now
                        });
                    }
                    else
                    {
                        UError.AddMessage("Não existe Tipo de Associação com Id " + usuario.TipoId);
                    }

                    string keyword = UAppSettings.GetSetting("Keyword");
                    // With no Senha given, the password is the last six characters of the Cpf. For
                    // example, "12345678901" gives "678901", and a Cpf shorter than six characters
                    // is used whole because Math.Max keeps the start index at 0.
                    string pass = Cripto.XoftEncode(
                        Senha == string.Empty ? usuario.Cpf.Substring(Math.Max(0, usuario.Cpf.Length - 6)) : Senha,
                        keyword);
                    retval.Senha = pass;

                    Add(retval);
                    SaveChanges();
                }
                else
                {
                    UError.AddMessage("Já existe um usuário cadastrado com esse cpf/cnpj.");
                }
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }

            return retval;
        }

        /// <summary>
        /// Saves a user from an already built entity, forcing IsAdmin to false. It returns null on
        /// a duplicate login or an exception. When Login or Nome is blank, the message is added and
        /// the passed user is returned unsaved, so callers must check UError rather than null.
        /// </summary>
        public Usuario AddUserPec(Usuario user, int tipo, int categoria)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(user.Login) || string.IsNullOrWhiteSpace(user.Nome))
                {
                    UError.AddMessage("O Nome e o Cpf do usuário devem ser preenchidos!");
                }
                else if (!Where(x => x.Login == user.Login).Any())
                {
                    // The relation collections must already exist on the passed user, because Add
                    // is called on them directly.
                    if (tipo == 1)
                    {
                        user.RelUsuarioAssociado.Add(new RelUsuarioAssociado
                        {
                            AssociadoId = categoria,
                            DataIni = DateTime.Now
                        });
                    }
                    else if (tipo == 2)
                    {
                        user.RelUsuarioNaoAssociado.Add(new RelUsuarioNaoAssociado
                        {
                            NaoAssociadoId = categoria,
                            DataIni = DateTime.Now
                        });
                    }
                    else
                    {
                        UError.AddMessage("Não existe Tipo de Associação com Id " + tipo);
                    }

                    string keyword = UAppSettings.GetSetting("Keyword");
                    // An empty Senha falls back to the last six characters of Login, as in the
                    // other Add overload. A null Senha is not equal to the empty string and is
                    // passed to the encoder as it is.
                    string pass = Cripto.XoftEncode(
                        user.Senha == string.Empty ? user.Login.Substring(Math.Max(0, user.Login.Length - 6)) : user.Senha,
                        keyword);
                    user.Senha = pass;
                    user.IsAdmin = false;
                    Add(user);
                    SaveChanges();
                   
                }
                else
                {
                    UError.AddMessage("Já existe um usuário cadastrado com esse cpf/cnpj.");
                    return null;
                }
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
                return null;
            }

            return user;
        }

        /// <summary>
        /// Cleans every phone number with LimparTelefone first, changing the passed user. It then
        /// checks for a duplicate login, a phone of Tipo 0, DDD and number given together, a first
        /// address of type "Residencial" and a login of at least 11 characters. IsInvalid then
        /// copies all Validator messages to UError. Returns true when invalid.
        /// </summary>
        public bool ValidateNewUser(Usuario user)
        {
            foreach (Telefone telefone in user.Telefones)
            {
                telefone.Numero = telefone.Numero.LimparTelefone();
            }

            if (user == null)
            {
                Validator.AddValidationError("O Usuário fornecido não é valido.", "", -1);
            }

            if (GetUsuarioByLoginWithIncludes(user.Login) != null)
            {
                Validator.AddValidationError(
                    "Já existe um usuário cadastrado no sistema com o CPF, CNPJ ou Passaporte informado, se o número informado pertence a você, acesse a página para recuperação de senha. Caso contrário, informe outro número no campo \"usuário\" e tente novamente.",
                    "Cpf/Cnpj", -1);
            }

            if (!user.Telefones.Any(x => x.Tipo == 0))
            {
                Validator.AddValidationError("O preenchimento do campo \"Telefone Residencial\" é obrigatório.",
                    "Telefones", -1);
            }

            // A phone is rejected when exactly one of DDD and Numero is filled. For example, DDD
            // "11" with an empty number fails, while both empty passes.
            if (user.Telefones.Any(x => (string.IsNullOrWhiteSpace(x.TelefoneDDD) && !string.IsNullOrWhiteSpace(x.Numero) || !string.IsNullOrWhiteSpace(x.TelefoneDDD) && string.IsNullOrWhiteSpace(x.Numero))))
            {
                Validator.AddValidationError("Para cadastrar um telefone ambos \"Numero\" e \"DDD\" são necessários.",
                    "Telefones", -1);
            }

            // First throws when the user has no addresses, so at least one address is required
            // before this check.
            if (!user.Enderecos.First().Tipo.Equals("Residencial"))
            {
                Validator.AddValidationError("O endereço para pessoa física deve obrigatoriamente ser \"Residencial\".",
                    "Tipo", -1);
            }

            if (user.Login.Length < 11)
            {
                Validator.AddValidationError("O Login deve ter no mínimo 11 caracteres.", "Login", -1);
            }

            return IsInvalid(user);
        }

        public bool ValidateUpdateUser(Usuario user)
        {
            // A zero Id is added to the Validator and reaches UError through IsInvalid together
            // with the field checks.
            Validator.That(user.Id, "Id").Not().IsZero("O Id do usuário é inválido.");
            return IsInvalid(user);
        }

        /// <summary>
        /// Returns true when the login does not exist or when UError already holds other errors.
        /// This Validator is not cleared either.
        /// </summary>
        public bool ValidateLogin(string login)
        {
            if (GetUsuarioByLoginWithIncludes(login) == null)
            {
                Validator.AddValidationError("Login inválido", "login", -1);
            }

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// The cookie payload carries only the user id. It is serialised to JSON and encoded with
        /// the user's own Guid in SerializeUserSettingsCookie.
        /// </summary>
        public struct CookieUser
        {
            public int Id;

            public CookieUser(int id)
            {
                Id = id;
            }
        }

        /// <summary>
        /// Reverses SerializeUserSettingsCookie in two steps: guid is decoded with the keyword to
        /// recover the user's Guid text, and that text is the key for decoding usCookie into the
        /// CookieUser JSON. A wrong keyword breaks both steps.
        /// </summary>
        public CookieUser GetCookie(string guid, string usCookie, string keyword = "")
        {
            if (keyword == "")
            {
                keyword = UAppSettings.GetSetting("Keyword");
            }
            string decode = Cripto.XoftDecode(guid, keyword);

            return JsonConvert.DeserializeObject<CookieUser>(Cripto.XoftDecode(usCookie, decode));
        }

        public CookieUser GetJsonCookie(string jsonCookie, string keyword = "")
        {
            // Expects a JSON object with "guid" and "us_cookie" members. A missing member yields
            // null and ToString then throws NullReferenceException.
            var obj = JObject.Parse(jsonCookie);
            string guid = obj["guid"].ToString();
            string usCookie = obj["us_cookie"].ToString();

            return GetCookie(guid, usCookie, keyword);
        }

        /// <summary>
        /// Builds the login payload: the user's Guid encoded with the keyword, the CookieUser
        /// encoded with that Guid, the user entity itself, a paid-annuity flag and the name of the
        /// last modifier.
        /// </summary>
        public object SerializeUserSettingsCookie(Usuario user, string keyword = "")
        {
            if (keyword == "")
            {
                keyword = UAppSettings.GetSetting("Keyword");
            }
            string guid = Cripto.XoftEncode(user.Guid.ToString(), keyword);
            string userCookie = Cripto.XoftEncode(JsonConvert.SerializeObject(new CookieUser(user.Id)),
                user.Guid.ToString());

            bool bolAnuidadePaga = false;

            // Missing day or month settings convert to 0, and new DateTime then throws
            // ArgumentOutOfRangeException, as it also does for a day that does not exist in that
            // month.
            var anuidadeDiaSetting = Convert.ToInt32(UAppSettings.GetSetting("DataAnuidadeDia"));
            var anuidadeMsSetting = Convert.ToInt32(UAppSettings.GetSetting("DataAnuidadeMes"));
            DateTime dateValidPgtoAnuidFromLastYear = new DateTime(DateTime.Now.Year, anuidadeMsSetting,
                anuidadeDiaSetting);
            // Up to and including the cutoff date, the previous year's annuity still counts. For
            // example, with day 31 and month 3, any day in February of year Y uses Y minus 1, and
            // any day in April uses Y.
            int currentYear = DateTime.Now.Date <= dateValidPgtoAnuidFromLastYear
                ? DateTime.Now.Year - 1
                : DateTime.Now.Year;

            // The flag is also true when the current calendar year is paid, so paying early counts
            // before the cutoff.
            bolAnuidadePaga = user.Anuidades.Any(y => y.Anuidade.AnoAnuidade == currentYear &&
                                                      y.Cobranca.StatusCobranca == StatusCobranca.Pago) || user
                .Anuidades.Any(y => y.Anuidade.AnoAnuidade == DateTime.Now.Year &&
                                    y.Cobranca.StatusCobranca == StatusCobranca.Pago);


            // retira as anuidades para que nao seja serializado
            user.Anuidades = null;

            // The Anuidades collection is set to null on the entity itself, so later code holding
            // this same instance sees no annuities.
            return new
            {
                guid = guid,
                us_guid = userCookie,
                sessionData = user,
                anuidadePagoForLoggedUserInCurrentYear = bolAnuidadePaga,
                whoAproved = user.LastModifiedByUsuario != null ? user.LastModifiedByUsuario.Nome : ""
            };
        }

        /// <summary>
        /// Stores the given relative path and returns it prefixed with the UrlPath setting. A
        /// failed lookup or save is returned as an error message.
        /// </summary>
        public string SaveImagePerfil(int usuarioId, string pathImage)
        {
            try
            {
                var user = GetUsuarioById(usuarioId);
                user.PathFoto = pathImage;
                Update(user);
                SaveChanges();
            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }

            return UMessage.SendSuccess(ConfigurationManager.AppSettings["UrlPath"] + pathImage);
        }


        /// <summary>
        /// Returns the caller's path prefix joined to PathFoto, or an empty success message when
        /// the user has no photo.
        /// </summary>
        public string GetImagemPerfil(int usuarioId, string path)
        {
            var user = GetUsuarioById(usuarioId);

            if (!string.IsNullOrEmpty(user.PathFoto))
                return UMessage.SendSuccess(string.Format("{0}{1}", path, user.PathFoto));

            return UMessage.SendSuccess("");
        }

        #region Associação/Não Associação

        /// <summary>
        /// Closes the first open relation of each kind by setting DataFim to now. A null collection
        /// is skipped. Nothing is saved.
        /// </summary>
        private void FinalizeAssociacao(Usuario user)
        {
            {
                var associacao = user.RelUsuarioAssociado != null
                    ? user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                    : null;
                var naoassociacao = user.RelUsuarioNaoAssociado != null
                    ? user.RelUsuarioNaoAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                    : null;

                if (associacao != null) associacao.DataFim = DateTime.Now;
                if (naoassociacao != null) naoassociacao.DataFim = DateTime.Now;
            }
        }

        /// <summary>
        /// Finds the UsuarioAno for the current calendar year or adds one. A new row's regional
        /// comes from the residential address city, and "São Paulo" is used when the user has no
        /// such address.
        /// </summary>
        private UsuarioAno GetOrCreateUsuarioAno(Usuario user)
        {
            var yearDate = DateTime.Now.Year;

            user.UsuarioAnos = user.UsuarioAnos ?? new List<UsuarioAno>();

            var ua = user.UsuarioAnos.FirstOrDefault(x => x.Ano == yearDate);

            if (ua == null)
            {
                var endereco = user.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial") 
                    ?? new Endereco() { Cidade = "São Paulo" };

                ua = new UsuarioAno()
                    {
                        Ano = DateTime.Now.Year,
                        RegionalId = RepRegional.GetOrDefaultByCidade(_context, endereco.Cidade).Id
                    };

                user.UsuarioAnos.Add(ua);
            }

            return ua;
        }
        
        /// <summary>
        /// When CrmUf is not "SP", including a null CrmUf, categories 1 to 5 move to 17, 18, 19, 20
        /// and 23. When CrmUf is "SP", those move back. For example, categoria 2 for CrmUf "RJ"
        /// becomes 18, and 18 for "SP" becomes 2. Other values pass through unchanged.
        /// </summary>
        public int CorrigeCategoriaSocioResidente(Usuario user, int categoria)
        {
            if (user.CrmUf != "SP")
            {
                switch(categoria)
                {
                    case 1: 
                        categoria = 17; 
                        break;

                    case 2: 
                        categoria = 18; 
                        break;

                    case 3: 
                        categoria = 19; 
                        break;

                    case 4: 
                        categoria = 20; 
                        break;

                    case 5: 
                        categoria = 23; 
                        break;
                }
            }
            else
            {
                switch(categoria)
                {
                    case 17: 
                        categoria = 1; 
                        break;

                    case 18: 
                        categoria = 2; 
                        break;

                    case 19: 
                        categoria = 3; 
                        break;

                    case 20: 
                        categoria = 4; 
                        break;

                    case 23: 
                        categoria = 5; 
                        break;
                }
            }

            return categoria;
        }

        /// <summary>
        /// Opens an associate relation starting now and adds it to the user and the current year's
        /// UsuarioAno. Document paths, their send date and a Pendente ValidacaoGarnezo are set only
        /// when at least one path is given.
        /// </summary>
        private void CreateRelacaoAssociado(Usuario user, int categoria, string doc, string doc2)
        {
            var relacao = new RelUsuarioAssociado {DataIni = DateTime.Now, AssociadoId = categoria};

            if (!string.IsNullOrEmpty(doc) || !string.IsNullOrEmpty(doc2))
            {
                relacao.PathDocumentoComprobatorio = doc;
                relacao.PathDocumentoComprobatorio2 = doc2;
                relacao.DataEnvioDocumento = DateTime.Now;
                relacao.ValidacaoGarnezo = ValidacaoGarnezo.Pendente;
            }

            // Overwrites the id set in the initializer, so the stored category follows the CRM
            // state rule rather than the raw argument.
            relacao.AssociadoId = CorrigeCategoriaSocioResidente(user, categoria);

            if (user.RelUsuarioAssociado == null)
                user.RelUsuarioAssociado = new List<RelUsuarioAssociado>();

            user.RelUsuarioAssociado.Add(relacao);

            var ua = GetOrCreateUsuarioAno(user);
            UpdateRegionalFor(user, ua);
            
            // The year row's links are set last, after UpdateRegionalFor has copied ids, so the
            // row points at the new associate relation object and its non-associate link is
            // cleared.
            ua.RelUsuarioNaoAssociado = null;
            ua.RelUsuarioAssociado = relacao;
        }

        /// <summary>
        /// Mirrors CreateRelacaoAssociado for non-associate relations, storing especialidade and
        /// leaving the category as given, since no state correction applies here.
        /// </summary>
        private void CreateRelacaoNaoAssociado(Usuario user, int categoria, string especialidade, string doc, string doc2)
        {
            var relacao = new RelUsuarioNaoAssociado
            {
                DataIni = DateTime.Now,
                NaoAssociadoId = categoria,
                Especialidade = especialidade
            };

            if (!string.IsNullOrEmpty(doc) || !string.IsNullOrEmpty(doc2))
            {
                relacao.PathDocumentoComprobatorio = doc;
                relacao.PathDocumentoComprobatorio2 = doc2;
                relacao.DataEnvioDocumento = DateTime.Now;
                relacao.ValidacaoGarnezo = ValidacaoGarnezo.Pendente;
            }
            
            if (user.RelUsuarioNaoAssociado == null)
                user.RelUsuarioNaoAssociado = new List<RelUsuarioNaoAssociado>();

            user.RelUsuarioNaoAssociado.Add(relacao);

            var ua = GetOrCreateUsuarioAno(user);
            UpdateRegionalFor(user, ua);
            
            ua.RelUsuarioNaoAssociado = relacao;
            ua.RelUsuarioAssociado = null;
        }

        /// <summary>
        /// Takes the regional from the residential address city, falling back to "São Paulo". It
        /// then switches to regional 35 when CrmUf is set and not "SP", or when CrmUf is empty and
        /// the address state is not "SP". For example, CrmUf "MG" gives 35 whatever the city, while
        /// CrmUf "SP" keeps the city's regional.
        /// </summary>
        private void UpdateRegionalFor(Usuario user, UsuarioAno userYear)
        {
            var address = user.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial") ??
                                     new Endereco() { Cidade = "São Paulo" };
            userYear.Regional = RepRegional.GetOrDefaultByCidade(_context, address.Cidade);
            var regionalId = userYear.Regional.Id;

            //correspondente/intercambio
            if ((!string.IsNullOrEmpty(user.CrmUf) && user.CrmUf != "SP") ||
                (string.IsNullOrEmpty(user.CrmUf) && address.Estado != "SP"))
            {
                regionalId = 35;
            }

            // Loads the regional entity by the final id, so the regional object and RegionalId
            // stay consistent even after the switch to 35.
            var regional = RepRegional.GetRegional(_context, regionalId);
            // Copies the ids of the open relations. For a relation created in the same unit of
            // work, the id does not yet hold a database key, which is why the creators also set
            // the navigation properties.
            userYear.RelUsuarioAssociadoId =
                user.RelUsuarioAssociado?.FirstOrDefault(x => !x.DataFim.HasValue)?.Id;
            userYear.RelUsuarioNaoAssociadoId =
                user.RelUsuarioNaoAssociado?.FirstOrDefault(x => !x.DataFim.HasValue)?.Id;
            userYear.Regional = regional;
            userYear.RegionalId = regionalId;
        }

        /// <summary>
        /// The document paths are read from the current open relation, associate first and then
        /// non-associate, before FinalizeAssociacao closes it. When keepDoc is false, or there are
        /// no documents, the new associate relation has no document fields. Nothing is saved here.
        /// </summary>
        public void ChangeUsuarioToSocio(Usuario user, int categoria, 
            bool keepDoc)
        {
            var associacao = user.RelUsuarioAssociado != null
                ? user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                : null;
            var naoassociacao = user.RelUsuarioNaoAssociado != null
                ? user.RelUsuarioNaoAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                : null;
            var doc = associacao != null
                ? associacao.PathDocumentoComprobatorio
                : naoassociacao != null ? naoassociacao.PathDocumentoComprobatorio : "";
            var doc2 = associacao != null
                ? associacao.PathDocumentoComprobatorio2
                : naoassociacao != null ? naoassociacao.PathDocumentoComprobatorio2 : "";

            FinalizeAssociacao(user);

            if (keepDoc)
            {
                CreateRelacaoAssociado(user, categoria, doc, doc2);
            }
            else
            {
                CreateRelacaoAssociado(user, categoria, null, null);
            }
        }

        /// <summary>
        /// Same flow as ChangeUsuarioToSocio, but the new relation is a non-associate relation and
        /// its category is stored without the CRM state correction.
        /// </summary>
        public void ChangeUsuarioToNaoSocio(Usuario user, int categoria, string especialidade,
            bool keepDoc)
        {
            var associacao = user.RelUsuarioAssociado != null
                ? user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                : null;
            var naoassociacao = user.RelUsuarioNaoAssociado != null
                ? user.RelUsuarioNaoAssociado.FirstOrDefault(x => !x.DataFim.HasValue)
                : null;
            var doc = associacao != null
                ? associacao.PathDocumentoComprobatorio
                : naoassociacao != null
                    ? naoassociacao.PathDocumentoComprobatorio
                    : "";
            var doc2 = associacao != null
                ? associacao.PathDocumentoComprobatorio2
                : naoassociacao != null
                    ? naoassociacao.PathDocumentoComprobatorio2
                    : "";

            FinalizeAssociacao(user);

            if (keepDoc)
            {
                CreateRelacaoNaoAssociado(user, categoria, especialidade, doc, doc2);
            }
            else
            {
                CreateRelacaoNaoAssociado(user, categoria, especialidade, null, null);
            }
        }

        /// <summary>
        /// Ensures the current year's row exists and recomputes its regional and relation ids from
        /// the user's present data.
        /// </summary>
        public void UpdateRegionalFor(Usuario user)
        {
            var ua = GetOrCreateUsuarioAno(user);
            UpdateRegionalFor(user, ua);
        }

        /// <summary>
        /// Moves the open associate relation to the next category: 4 becomes 1 and any other id
        /// goes up by one, so 2 becomes 3 and 4 becomes 1. The old relation is closed, the new one
        /// is stamped with DataAtualizacaoAnual, and the category is not passed through
        /// CorrigeCategoriaSocioResidente.
        /// </summary>
        public void UpdateAssociacaoAnual(Usuario user)
        {
            var relacao = user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue);
            var categoria = relacao.AssociadoId;

            switch (relacao.AssociadoId)
            {
                case 4:
                    categoria = 1;
                    break;
                default:
                    categoria ++;
                    break;
            }

            if (relacao != null)
                relacao.DataFim = DateTime.Now;

            var novaRelacao = new RelUsuarioAssociado
            {
                DataIni = DateTime.Now,
                AssociadoId = categoria,
                DataAtualizacaoAnual = DateTime.Now
            };

            user.RelUsuarioAssociado.Add(novaRelacao);

            var ua = GetOrCreateUsuarioAno(user);
            UpdateRegionalFor(user, ua);

            ua.RelUsuarioNaoAssociado = null;
            ua.RelUsuarioAssociado = novaRelacao;
        }

        public IQueryable<Usuario> GetUsuariosComPendencia()
        {
            // Both relation navigations are included so the document checks below can read
            // RequerDocumento.
            var users = Include("RelUsuarioNaoAssociado.NaoAssociado", "RelUsuarioAssociado.Associado");

            // Keeps associates whose open category requires a document, whose validation is still
            // Pendente and whose document path is set.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && (y.Associado.RequerDocumento
                                                                                               &&
                                                                                               y.ValidacaoGarnezo ==
                                                                                               ValidacaoGarnezo
                                                                                                   .Pendente)
                                                                        && y.PathDocumentoComprobatorio != ""
                                                                        &&
                                                                        y.PathDocumentoComprobatorio != null));

            string url = ConfigurationManager.AppSettings["UrlPath"];

            // The loop runs the query once and prefixes UrlPath to the open relation's path on
            // those loaded objects. The returned query runs again when the caller enumerates it.
            foreach (var user in result)
            {
                if(user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio = url +user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio;
            }

            return result;
        }

        public IQueryable<Usuario> GetNaoAssociadosComPendencia()
        {
            var users = Include("RelUsuarioNaoAssociado.NaoAssociado");

            // Same pending-document rule as GetUsuariosComPendencia, applied to open non-associate
            // relations.
            var result =
                users.Where(
                    x =>
                        x.RelUsuarioNaoAssociado.Any(
                            y => y.DataFim == null && (y.NaoAssociado.RequerDocumento && y.ValidacaoGarnezo == ValidacaoGarnezo.Pendente
                         && y.PathDocumentoComprobatorio != ""
                         && y.PathDocumentoComprobatorio != null)));


            string url = ConfigurationManager.AppSettings["UrlPath"];

            foreach (var user in result)
            {
                if (user.RelUsuarioNaoAssociado.Any(x => !x.DataFim.HasValue))
                    user.RelUsuarioNaoAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio = url + user.RelUsuarioNaoAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio;
            }
           
            return result;
        }

        public IQueryable<Usuario> GetAgregadosComPendencia()
        {
            var users = Include("RelUsuarioAssociado.Associado");

            // Uses AssociadoId above 7 instead of RequerDocumento, so every such open category
            // with a pending, non-empty document counts.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && y.AssociadoId > 7
                                                                         && y.ValidacaoGarnezo == ValidacaoGarnezo.Pendente
                                                                         && y.PathDocumentoComprobatorio != ""
                                                                         && y.PathDocumentoComprobatorio != null));

            string url = ConfigurationManager.AppSettings["UrlPath"];

            foreach (var user in result)
            {
                if (user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio = url + user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio;
            }

            int currentYear = DateTime.Now.Year;
            // After the path prefixing, keeps only users whose UsuarioAno for the current calendar
            // year has LiberacaoBoleto false.
            return result.Where(x => x.UsuarioAnos.FirstOrDefault(y => y.Ano == currentYear).LiberacaoBoleto == false);
        }

       public IQueryable<Usuario> GetAllComPendencia()
        {
            var users = Include("RelUsuarioNaoAssociado.NaoAssociado", "RelUsuarioAssociado.Associado");

            // The associate branch requires a Pendente validation, while the non-associate branch
            // only requires a category that needs a document and a non-empty path.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && (y.Associado.RequerDocumento
                && y.ValidacaoGarnezo == ValidacaoGarnezo.Pendente)
                && y.PathDocumentoComprobatorio != ""
                && y.PathDocumentoComprobatorio != null)
                || x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && (y.NaoAssociado.RequerDocumento)
                
                && y.PathDocumentoComprobatorio != ""
                && y.PathDocumentoComprobatorio != null));


            string url = ConfigurationManager.AppSettings["UrlPath"];

            // A user with an open associate relation gets its path prefixed; only users without
            // one get the non-associate path prefixed.
            foreach (var user in result)
            {
                if (user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio = url + user.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio;
                else if (user.RelUsuarioNaoAssociado.Any(x => !x.DataFim.HasValue))
                    user.RelUsuarioNaoAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio = url + user.RelUsuarioNaoAssociado.First(x => !x.DataFim.HasValue).PathDocumentoComprobatorio;
            }

            return result;
        }

        public IQueryable<Usuario> GetAssociadosSemDocumentacao()
        {
            var users = Include("RelUsuarioAssociado.Associado");

            // Associates whose open category requires a document but whose path is null or empty.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && (y.Associado.RequerDocumento 
            && (y.PathDocumentoComprobatorio == "" ||
                                                                       y.PathDocumentoComprobatorio == null))));

            return result;
        }

        public IQueryable<Usuario> GetNaoAssociadosSemDocumentacao()
        {
            var users = Include("RelUsuarioNaoAssociado.NaoAssociado");

            // Non-associates whose open category requires a document but whose path is null or
            // empty.
            var result =
                users.Where(
                    x =>
                        x.RelUsuarioNaoAssociado.Any(
                            y =>
                                y.DataFim == null && (y.NaoAssociado.RequerDocumento && (y.PathDocumentoComprobatorio == "" ||
                                                                           y.PathDocumentoComprobatorio == null))));
            return result;
        }

        public IQueryable<Usuario> GetAgregadosSemDocumentacao()
        {
            var users = Include("RelUsuarioAssociado.Associado");

            // Open associate categories above 7 with no document path, regardless of
            // RequerDocumento.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && y.AssociadoId > 7 && (y.PathDocumentoComprobatorio == "" ||
                                                                         y.PathDocumentoComprobatorio == null)));
            return result;
        }

        public IQueryable<Usuario> GetAgregados()
        {
            var users = Include("RelUsuarioAssociado.Associado");
            // Every user whose open associate category is above 7, with or without documents.
            var result = users.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && y.AssociadoId > 7));
            return result;
        }

        #endregion
        public List<Usuario> GetUsersByListId(List<int> model)
        {
            // An empty list returns an empty result without querying, and a null list throws
            // ArgumentNullException from Any.
            if (model.Any())
            {
                return Include("RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado","Anuidades.Anuidade", "Anuidades.Cobranca.Pagamento.Recebivel", "Emails", "Telefones", "Enderecos")
                    .Where(x => model.Contains(x.Id))
                    .ToList();
            }
            else
            {
                return new List<Usuario>();
            }
        }

        public List<Usuario> GetUsersByListGuid(List<string> model)
        {
            var listGuid = new List<Guid>();
            // Every string is parsed before the empty check, so one malformed Guid throws
            // FormatException and a null entry throws ArgumentNullException.
            model.ForEach(x => listGuid.Add(Guid.Parse(x)));

            if (model.Any())
            {
                return Include("Emails", "Telefones", "Enderecos")
                    .Where(x => listGuid.Contains(x.Guid))
                    .ToList();
            }
            else
            {
                return new List<Usuario>();
            }
        }

        public bool CheckIsSocioByUsuarioId(int usuarioId)
        {
            // True only when the id belongs to a live user with an open associate relation.
            return
                Any(
                    x => x.Id == usuarioId && x.RelUsuarioAssociado.Any(y => y.DataFim == null));
        }

        public bool CheckExisteLogin(string cpf)
        {
            // Matches the exact login with no trimming and only among live users, so a deleted
            // user's login is reported as free.
            return Any(x => x.Login == cpf);
        }
        

        /// <summary>
        /// Asks an external SOAP service about the given login and returns true only when the whole
        /// response text is "Q". Any network or XML exception returns false, so failure and a
        /// negative answer look the same.
        /// </summary>
        public bool IsAdimplenteFebrasgoByLogin(string login)
        {
            try
            {
                // The login is placed into the envelope by string.Format with no XML escaping, so
                // it must contain only characters that are valid in element text.
                var sXml1 = string.Format(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
                                <s:Body>
                                    <consultaAdiplente xmlns=""http://tempuri.org/"">
                                        <cpf>{0}</cpf>
                                    </consultaAdiplente>
                                </s:Body>
                            </s:Envelope>", login);

                string status = "";
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add("Content-Type", "text/xml;charset=utf-8");
                    wc.Headers.Add("SOAPAction", "\"http://tempuri.org/consultaAdiplentePortType/ConsultaCep\"");

                    var soapResponse = wc.UploadString("http://status-service.example/webservices/adiplente.php", sXml1);
                    XmlDocument result = new XmlDocument();
                    // With XmlResolver set to null, LoadXml resolves no external DTDs or entities
                    // from the response.
                    result.XmlResolver = null;
                    if (!string.IsNullOrEmpty(soapResponse))
                    {
                        result.LoadXml(soapResponse);
                        // InnerText joins the text of every node in the response, so any extra
                        // text around the status value makes the comparison with "Q" fail.
                        status = result.InnerText;
                    }
                    else
                    {
                        status = "";
                    }
                }

                return status == "Q" ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
