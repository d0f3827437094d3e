/*
 * Manages member accounts over one Entity Framework context: login payloads, password reset by
 * code, membership category changes, profile sub-lists (education, addresses, emails, phones),
 * upload and review of proof documents, mobile settings, credits, yearly batch jobs and full
 * account deletion. The constructor builds every repository and the annuity, event and billing
 * domains on that same context, so they all work on one set of tracked entities. A relation row
 * with no DataFim is treated throughout as the member's current category. Most methods record
 * problems through UError and return a string built by UMessage instead of throwing; the mobile
 * and profile update methods rethrow instead. Disposing the instance disposes the context it was
 * given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;
using System.Transactions;
using Business.Utils;
using Data.Entities;
using Business.Financeiro;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using Data.Entities.Evento;
using Febrasgo;

namespace Business.Domain
{
    /// <summary>
    /// Owns the context passed to its constructor and disposes it in Dispose, so callers must not
    /// use that context after disposing this object.
    /// </summary>
    public class UsuarioDomain : IDisposable
    {
        /// <summary>
        /// Shared by every repository and sub-domain below; Login and LoginByInscricaoIdOrCpf
        /// switch its lazy-loading flag, and GenerateNewYear runs raw SQL through it.
        /// </summary>
        protected Data.SgunEntities _context;
        /// <summary>
        /// Set once Dispose(bool) has run, so the context is disposed at most once.
        /// </summary>
        private bool isDisposed;
        private RepRecuperaSenha repRecuperaSenha;
        /// <summary>
        /// Public, so callers can query users through the same context this domain saves with.
        /// </summary>
        public RepUsuario repUsuario { get; set; }
        private RepFormacao repFormacao;
        private RepEndereco repEndereco;
        private RepTelefone repTelefone;
        private RepEmail repEmail;
        private RepFaculdade repFaculdade;
        private RepAssociados repAssociados;
        private RepNaoAssociados repNaoAssociados;
        private RepCupom repCupom;
        private RepRelAssociado repRelAssociado;
        private RepRelNaoAssociado repRelNaoAssociado;
        private RepUsuarioLiberadoEvento repUsuarioLiberadoEvento;
        private RepInstituicaoResidencia repInstituicaoResidencia;
        private RepUsuarioCobranca repUsuarioCobranca;
        private RepUsuarioEvento repUsuarioEvento;
        private RepInscricao repInscricao;
        private RepCobranca repCobranca;
        private RepPerfilNavegacao repPerfilNavegacao;
        private AnuidadeDomain anuidadeDomain;
        private EventoDomain eventoDomain;
        private CobrancaDomain cobrancaDomain;
        private RepUsuarioAno repUsuarioAno;
        private RepLogTransacao repLogTransacao;
        private RepAnuidadeGerada repAnuidadeGerada;
        private RepUsuarioMobile repUsuarioMobile;
        private RepAnuidade repAnuidade;
        private RepUsuarioCreditoUtilizado repUsuarioCreditoUtilizado;
        private RepEvento repEvento;
        private RepDestinatarioCupom repDestinatarioCupom;
        private RepBrinde repBrinde;
        private RepNotificacao repNotificacao;

        /// <summary>
        /// Builds every repository and sub-domain on the given context, so an entity loaded through
        /// one of them is tracked by the same context another one updates.
        /// </summary>
        public UsuarioDomain(Data.SgunEntities context)
        {
            _context = context;
            repUsuario = new RepUsuario(_context);
            repRecuperaSenha = new RepRecuperaSenha(context);
            repFormacao = new RepFormacao(context);
            repEndereco = new RepEndereco(context);
            repTelefone = new RepTelefone(context);
            repEmail = new RepEmail(context);
            repFaculdade = new RepFaculdade(context);
            repAssociados = new RepAssociados(context);
            repNaoAssociados = new RepNaoAssociados(context);
            repCupom = new RepCupom(context);
            repRelAssociado = new RepRelAssociado(context);
            repRelNaoAssociado = new RepRelNaoAssociado(context);
            repUsuarioLiberadoEvento = new RepUsuarioLiberadoEvento(context);
            repInstituicaoResidencia = new RepInstituicaoResidencia(context);
            repUsuarioCobranca = new RepUsuarioCobranca(context);
            repUsuarioCobranca = new RepUsuarioCobranca(context);
            repUsuarioEvento = new RepUsuarioEvento(context);
            repInscricao = new RepInscricao(context);
            repCobranca = new RepCobranca(context);
            repPerfilNavegacao = new RepPerfilNavegacao(context);
            anuidadeDomain = new AnuidadeDomain(context);
            eventoDomain = new EventoDomain(context);
            cobrancaDomain = new CobrancaDomain(context);
            repUsuarioAno = new RepUsuarioAno(context);
            repAnuidadeGerada = new RepAnuidadeGerada(context);
            repUsuarioMobile = new RepUsuarioMobile(context);
            repAnuidade = new RepAnuidade(context);
            repEvento = new RepEvento(context);
            repUsuarioCreditoUtilizado = new RepUsuarioCreditoUtilizado(context);
            repDestinatarioCupom = new RepDestinatarioCupom(context);
            repBrinde = new RepBrinde(context);
            repNotificacao = new RepNotificacao(context);
        }

        /// <summary>
        /// Returns the registration's user only when a billing whose token matches the
        /// registration's token, compared case-insensitively, is Finalizada; a null registration
        /// token is compared as an empty string, and a missing registration or unpaid billing
        /// yields null.
        /// </summary>
        public Usuario GetUsuarioByInscricaoId(int inscricaoId)
        {
            var inscricao = repInscricao.Where(x => x.Id == inscricaoId).FirstOrDefault();
            if (inscricao != null)
            {
                if (
                    repCobranca.Where(
                    x => x.TokenCobranca.ToLower() == (inscricao.TokenCobranca ?? "").ToLower() && x.StatusCobranca == StatusCobranca.Finalizada)
                    .Any())
                {
                    // Follows registration to UsuarioEvento and then to the user by login.
                    var usuarioEvento = repUsuarioEvento.Where(x => x.Id == inscricao.UsuarioEventoId).FirstOrDefault();
                    var usuario = repUsuario.First(x => x.Login == usuarioEvento.LoginUsuario);
                    // The returned user's relation collections are replaced by lists holding only
                    // open relations, so callers see just the current category.
                    usuario.RelUsuarioAssociado = usuario.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).ToList();
                    usuario.RelUsuarioNaoAssociado = usuario.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).ToList();
                    if (usuario != null) return usuario;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the user up by login and password, marks whether the annuity is paid, and returns
        /// the serialized settings cookie inside a success message; bad credentials or any
        /// exception give an error message instead.
        /// </summary>
        public string Login(string login, string senha)
        {
            try
            {
                // The same setting value is passed both to the credential lookup and to the cookie
                // serializer.
                var keywork = UAppSettings.GetSetting("Keyword");
                var usuario = repUsuario.GetUsuario(login, senha , keywork);
                if (usuario != null)
                {
                    var lastAnnuity = repAnuidade.GetLastAnuidadeByCurrentYear();
                    // AnuidadePaga is true when a finalized billing exists for the year of the
                    // annuity GetLastAnuidadeByCurrentYear returns, or for the current calendar
                    // year; e.g. if that annuity is for the previous year, a paid billing for
                    // either that year or the current one counts.
                    usuario.AnuidadePaga = usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Finalizada) || usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year && x.Cobranca.StatusCobranca == StatusCobranca.Finalizada);

                    var serializedObj = repUsuario.SerializeUserSettingsCookie(usuario, keywork);

                    // Lazy loading is off only while UMessage.SendSuccess builds the response and
                    // is switched back on right after, so later queries on the shared context
                    // still load navigation properties.
                    _context.Configuration.LazyLoadingEnabled = false;
                    var successMessage = UMessage.SendSuccess(serializedObj);
                    _context.Configuration.LazyLoadingEnabled = true;

                    return successMessage;
                }
                else
                {
                    UError.AddMessage("Login e/ou senha inválidos.");
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            // Reached on invalid credentials and after exceptions; returns the messages recorded
            // through UError.
            return UMessage.SendErrors();
        }

        /// <summary>
        /// Accepts either a login or a registration code and returns the settings cookie only if
        /// the user has a registration in an event whose DataInicial falls in the current year;
        /// anything else records the invalid-code message.
        /// </summary>
        public string LoginByInscricaoIdOrCpf(string key)
        {
            try
            {
                // First tries the key as a login, eager-loading both relation kinds together with
                // their category rows.
                var usuario = repUsuario.Include("RelUsuarioAssociado.Associado", "RelUsuarioNaoAssociado.NaoAssociado").FirstOrDefault(x => x.Login == key);
                if (usuario == null)
                {
                    var firstCharacter = key.Substring(0, 1);
                    // Otherwise the first character is dropped and leading zeros trimmed before
                    // parsing the registration id, e.g. X000457 becomes 457, while a key starting
                    // with 8 maps to id 0. An empty key, a non-numeric remainder or one made only
                    // of zeros makes Substring or Convert.ToInt32 throw, which the catch turns
                    // into an error message.
                    var inscricaoId = firstCharacter != "8" ? Convert.ToInt32(key.Substring(1).TrimStart('0')) : 0;
                    usuario = GetUsuarioByInscricaoId(inscricaoId);
                }

                if (usuario != null)
                {
                    // Ids of every UsuarioEvento row for the login; the query below only checks
                    // whether any registration among them belongs to an event starting this year.
                    var userEvento = repUsuarioEvento.GetUsuarioEventoByLogin(usuario.Login).Select(x => x.Id);

                    if (repInscricao.Where(x => userEvento.Contains(x.UsuarioEventoId) && x.Evento.DataInicial.Year == DateTime.Now.Year).FirstOrDefault() != null)
                    {
                        // Same lazy-loading toggle as in Login; here the serializer receives an
                        // empty string instead of the Keyword setting.
                        _context.Configuration.LazyLoadingEnabled = false;
                        var successMessage = UMessage.SendSuccess(repUsuario.SerializeUserSettingsCookie(usuario, ""));
                        _context.Configuration.LazyLoadingEnabled = true;

                        return successMessage;
                    }
                }

                // Reached when no user was found or the user has no registration in a current-year
                // event.
                UError.AddMessage("Código ou CPF Inválido.");
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }

            return UMessage.SendErrors();
        }
        /// <summary>
        /// Removes the user and everything tied to it: child collections, unpaid billings and their
        /// UsuarioCobranca rows, event registrations with their billings cancelled, coupon
        /// recipients, annuities, event links, navigation profiles, year rows and gifts, then the
        /// user itself. Any exception returns false without recording a message, so callers only
        /// learn that it failed.
        /// </summary>
        public bool DeleteUsuario(int usuarioId)
        {
            try
            {
                var usuario = repUsuario.GetUsuarioWithIncludes(usuarioId);
                // The user is first updated and saved with LastModifiedByUsuarioId set to 1, then
                // reloaded with its includes before any deletion starts.
                usuario.LastModifiedByUsuarioId = 1;
                repUsuario.Update(usuario);
                repUsuario.SaveChanges();

                usuario = repUsuario.GetUsuarioWithIncludes(usuarioId);
                // Each collection is copied with ToList so the loop does not enumerate the same
                // collection it deletes from.
                usuario.Enderecos.ToList().ForEach(repEndereco.Delete);
                usuario.Emails.ToList().ForEach(repEmail.Delete);
                usuario.Telefones.ToList().ForEach(repTelefone.Delete);
                usuario.Cupoms.ToList().ForEach(repCupom.Delete);
                usuario.Formacoes.ToList().ForEach(repFormacao.Delete);
                usuario.EventosLiberados.ToList().ForEach(repUsuarioLiberadoEvento.Delete);
                usuario.UsuarioAnos.ToList().ForEach(repUsuarioAno.Delete);
                usuario.RelUsuarioAssociado.ToList().ForEach(repRelAssociado.Delete);
                usuario.RelUsuarioNaoAssociado.ToList().ForEach(repRelNaoAssociado.Delete);
                if (usuario.InstituicaoResidencia != null)
                {
                    repInstituicaoResidencia.Delete(usuario.InstituicaoResidencia);
                }

                // Only billings not yet Finalizada are removed, through
                // CobrancaDomain.DeleteCobrancaSemPagamento; finalized billings stay.
                repCobranca.Where(x => x.UsuarioCobranca.LoginUsuario == usuario.Login && x.StatusCobranca != StatusCobranca.Finalizada).ToList().ForEach(c => {
                    cobrancaDomain.DeleteCobrancaSemPagamento(c.TokenCobranca);
                });
                // A UsuarioCobranca row is deleted only when at least one of its billings is
                // unfinished; a row whose billings are all finalized is kept.
                repUsuarioCobranca.Where(x => x.LoginUsuario == usuario.Login && x.Cobrancas.Any(z => z.StatusCobranca != StatusCobranca.Finalizada)).ToList().ForEach(repUsuarioCobranca.Delete);
                // Every registration of the user goes through EventoDomain, which deletes it and
                // cancels its billing with the given note.
                repInscricao.Where(x => x.UsuarioEvento.LoginUsuario == usuario.Login).ToList().ForEach(i => {
                    eventoDomain.DeleteInscricaoAndCancelCobranca(i.Id, "Cobrança cancelada automáticamente devido a exclusão do usuário.");
                });
                repDestinatarioCupom.Where(x => x.LoginUsuario == usuario.Login).ToList().ForEach(repDestinatarioCupom.Delete);
                // Each annuity is reloaded by id through RepAnuidadeGerada before AnuidadeDomain
                // deletes it and cancels its billing.
                usuario.Anuidades.ToList().ForEach(a =>
                {
                    anuidadeDomain.DeleteAnuidadeAndCancelCobranca(repAnuidadeGerada.GetAnuidadeGeradaById(a.Id), "Cobrança cancelada automáticamente devido a exclusão do usuário.");
                });

                repUsuarioEvento.Where(x => x.LoginUsuario == usuario.Login).ToList().ForEach(repUsuarioEvento.Delete);
                // Navigation profiles, year rows and gifts are matched by user id in queries
                // rather than through the user's navigation collections.
                repPerfilNavegacao.Where(p => p.IdUsuario == usuarioId).ToList().ForEach(x => {

                    repPerfilNavegacao.Delete(x);
                });
                repUsuarioAno.Where(p => p.UsuarioId == usuarioId).ToList().ForEach(x => {

                    repUsuarioAno.Delete(x);
                });

                repBrinde.Where(b => b.Usuario.Id == usuarioId).ToList().ForEach(x => {
                    repBrinde.Delete(x);
                });

                // The user row goes last, once its dependants have been marked for deletion, and
                // SaveChanges then writes the pending deletes.
                repUsuario.Delete(usuario);
                repUsuario.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Resets a password from a recovery code: the code must resolve to both a user and a
        /// RecuperaSenha record, the record must be Ativo, and it must be at most 24 hours old;
        /// e.g. a record created 25 hours ago gets the expired message. Each failed check returns a
        /// Fault message without changing anything.
        /// </summary>
        public string ChangePasswordWithCode(string code, string password)
        {
            // Both lookups run outside the try below, so a code that does not decode to a numeric
            // id throws to the caller.
            var usuario = repUsuario.GetUserByCode(code);
            var recuperaSenha = GetRecuperaSenhaByCode(code);

            if (usuario == null || recuperaSenha == null)
            {
                return UMessage.SendMessage("Solicitação de recuperação de senha inválida.", UMessageType.Fault);
            }

            if (!recuperaSenha.Ativo)
            {
                return UMessage.SendMessage("Solicitação de recuperação de senha expirada.", UMessageType.Fault);
            }

            // TotalHours is fractional, so 24.5 hours already counts as expired while exactly 24
            // does not.
            if ((DateTime.Now - recuperaSenha.DataInclusao).TotalHours > 24)
            {
                return UMessage.SendMessage("Solicitação de recuperação de senha expirada.", UMessageType.Fault);
            }

            try
            {
                // Expiring the request and changing the password share one TransactionScope: if
                // either throws, Complete is never reached and both are rolled back, so a code
                // cannot be spent without a password change or stay usable after one.
                using (var transaction = new TransactionScope())
                {
                    repRecuperaSenha.SetExpired(recuperaSenha);
                    // ChangePassword receives the current password, decoded with the Keyword
                    // setting, alongside the new one.
                    repUsuario.ChangePassword(usuario, Cripto.XoftDecode(usuario.Senha, ConfigurationManager.AppSettings["Keyword"]), password, false);
                    transaction.Complete();
                }
                return UMessage.SendSuccess("Senha alterada com sucesso.");
            }
            catch (Exception ex)
            {
                return UMessage.SendErrors();
            }
        }

        /// <summary>
        /// The code decodes with the Keyword setting into a pipe-separated string whose first field
        /// is the RecuperaSenha id; e.g. a decoded 42|... loads record 42. A non-numeric first
        /// field makes Convert.ToInt32 throw.
        /// </summary>
        public RecuperaSenha GetRecuperaSenhaByCode(string code)
        {
            var recuperaSenhaId = Convert.ToInt32(Cripto.XoftDecode(code, ConfigurationManager.AppSettings["Keyword"]).Split(new[] { '|' }).First());
            return repRecuperaSenha.Get(recuperaSenhaId);
        }
        /// <summary>
        /// Maps a marital-status label to a numeric code, e.g. Casado(a) gives 2 and União Estável
        /// gives 5, while Viúvo(a) gives 1. Every path assigns, so the initial 1 is always
        /// overwritten; any unlisted label, including null, reaches default and gives 6. Matching
        /// is exact and case-sensitive.
        /// </summary>
        internal int checkStatePersonFebrasgo(string state)
        {
            var resultReturn = 1;
            switch (state)
            {
                case "Casado(a)": resultReturn = 2; break;
                case "Solteiro(a)": resultReturn = 3; break;
                case "Divorciado(a)": resultReturn = 4; break;
                case "Viúvo(a)": resultReturn = 1; break;
                case "União Estável": resultReturn = 5; break;
                default: resultReturn = 6; break;
            }
            return resultReturn;
        }
        /// <summary>
        /// Parses the associated record from model.Data, finds the user whose login is its cpf_cnpj
        /// digits, updates that user's category from it, and for associated.status_changed also
        /// imports the newest invoice into annuities. The other listed events need only the
        /// category update. It always returns an empty string, and failures reach admin users as
        /// notifications instead of the caller.
        /// </summary>
        public string SyncFebrago(SgunModels.Models.FebrasgoModel model, UnitOfWork _unit)
        {
            try
            {
                Febrasgo.Associated associated = FebrasgoRequest.Associated(model.Data);
                // Dots and dashes are stripped, e.g. 111.222.333-44 becomes 11122233344, and the
                // result is used as the login.
                string key = associated.cpf_cnpj.Replace(".", "").Replace("-", "");

                Data.Entities.Usuario user = repUsuario.GetUsuarioByLogin(key);

                // Runs before the switch, so it applies to every event value, including ones the
                // switch does not list.
                repUsuario.updateCategoryFebrasgo(associated, user);
                switch (model.Event)
                {
                    case "associated.created":
                        break;
                    case "associated.updated":
                        break;
                    case "associated.status_changed":
                        // Picks the invoice with the highest year; with no invoices FirstOrDefault
                        // yields null, which is passed on to ImportFebrasgo as is.
                        Febrasgo.Invoice invoice = FebrasgoRequest.AssociatedInvoice(model.Data).OrderByDescending(x => x.year).FirstOrDefault();
                        anuidadeDomain.ImportFebrasgo(associated, invoice, _unit);
                        break;
                    case "associated.deleted":
                        break;
                }

            }
            catch (Exception e)
            {
                // On any exception each user with IsAdmin and Categoria 1 gets a notification
                // carrying the exception message, and the notifications are saved; the exception
                // is not rethrown.
                repUsuario.Where(x => x.IsAdmin && x.Categoria == 1).ToList().ForEach(u =>
                {
                    repNotificacao.Add(u, "Ocorreu um problema na Sincronização da Febrasgo " + e.Message);
                });
                repNotificacao.SaveChanges();

            }

            return "";
        }
        /// <summary>
        /// Delegates to the repository and returns its message unchanged.
        /// </summary>
        public string ConfirmaSocio(int inscricao)
        {
            return repUsuario.ConfirmaSocio(inscricao);
        }

        public string UpdateAssociacaoAgregados(UnitOfWork unit)
        {
            // Selects users with a Residencial address outside SP whose open associate relation is
            // not already one of categories 17 to 21, and hands them to the batch overload.
            int[] agregados = new int[] { 17, 18, 19, 20, 21 };
            var users = repUsuario.Where(x => x.Enderecos.Any(e => e.Tipo == "Residencial" && e.Estado != "SP") &&
                x.RelUsuarioAssociado.Any(a => a.DataFim == null && !agregados.Contains(a.AssociadoId)));

            return UpdateAssociacaoAgregados(unit, users);
        }

        /// <summary>
        /// Processes at most 250 users per call, remapping each user's open associate category as 1
        /// to 17, 2 to 18, 3 to 19, and both 4 and 5 to 20; any other category is left alone. Each
        /// user must have an open associate relation, which the parameterless overload's filter
        /// ensures; users moved to 17 to 20 drop out of that filter, so repeated calls work through
        /// the rest.
        /// </summary>
        public string UpdateAssociacaoAgregados(UnitOfWork unit, IQueryable<Usuario> users)
        {
            var categoriaSocio = 0;
            // Take is applied to the IQueryable before ToList, so the limit of 250 is part of the
            // database query.
            foreach (var user in users.Take(250).ToList())
            {
                // Reset per user so a category chosen for the previous user cannot carry over.
                categoriaSocio = 0;
                switch (user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault().AssociadoId)
                {
                    case 1: categoriaSocio = 17; break;
                    case 2: categoriaSocio = 18; break;
                    case 3: categoriaSocio = 19; break;
                    case 4:
                    case 5: categoriaSocio = 20; break;
                }
                // Runs the full category change with keepDoc false and no attendant; its returned
                // message is discarded, and the method still reports completion.
                if (categoriaSocio > 0) UpdateUsuarioAssociacao(unit, user.Id, true, categoriaSocio, null, false);

            }
            return "Atualizacao Concluída";
        }
        /// <summary>
        /// Moves a user to an associate (toAssociado) or non-associate category toCategoria and
        /// adjusts the current year's annuity billing to match. Control jumps to DONE as soon as
        /// the outcome is decided; if UError holds no errors there, changes are saved and a
        /// UsuarioCategoriaUpdateModel is returned, otherwise the recorded errors. Asking for the
        /// category the user already has is an error unless an atendente is given.
        /// </summary>
        public string UpdateUsuarioAssociacao(UnitOfWork unit, int usuarioId, bool toAssociado, int toCategoria, string especialidade, bool keepDoc, string atendente = null)
        {
            // Set only when a new billing is created on the existing current-year annuity; the
            // result's CobrancaFinalizada reads it.
            Cobranca cobrancaLiberacao = null;
            // Runs before the user is loaded, so pending event registrations and their unpaid
            // billings are gone when the category changes; it returns early when type and category
            // are unchanged.
            DeletaInscricoesCobrancas(usuarioId, toAssociado, toCategoria);
            Usuario user = repUsuario.GetUsuarioByIdWithIncludesCobrancaAnuidade(usuarioId);
            var rel = user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
            var relNao = user.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();

            int anoAtual = DateTime.Now.Year;
            // The annuity for the current calendar year, or null; it drives both the cancellation
            // of the old billing and the choice between generating a new annuity and billing this
            // one again.
            Data.Entities.Anuidade.AnuidadeGerada anuidadeAberta = user.Anuidades.FirstOrDefault(p => p.Anuidade.AnoAnuidade == anoAtual);


            // A user with no open relation of either kind first gets one for the target category;
            // the local rel and relNao stay null, so the change logic below still runs for that
            // user.
            if (rel == null && relNao == null)
            {
                if (toAssociado)
                {
                    // CorrigeCategoriaSocioResidente may replace the requested category, and its
                    // result is what the new relation stores.
                    toCategoria = repUsuario.CorrigeCategoriaSocioResidente(user, toCategoria);
                    user.RelUsuarioAssociado.Add(new RelUsuarioAssociado()
                    {
                        UsuarioId = user.Id,
                        AssociadoId = toCategoria,
                        DataIni = DateTime.Now
                    });
                }
                else
                {
                    user.RelUsuarioNaoAssociado.Add(new RelUsuarioNaoAssociado()
                        {
                            UsuarioId = user.Id,
                            NaoAssociadoId = toCategoria,
                            DataIni = DateTime.Now,
                            Especialidade = especialidade
                        });
                }
            }

            if (toAssociado)
                {


                    // The associate change proceeds only if the category differs; it is then
                    // corrected and compared again, because the correction can turn it into the
                    // current category, which leads to the incompatible-or-same error below.
                    if (rel == null || rel.AssociadoId != toCategoria)
                    {
                        toCategoria = repUsuario.CorrigeCategoriaSocioResidente(user, toCategoria);
                        if (rel == null || rel.AssociadoId != toCategoria)
                        {
                            // A billing address is required: with none flagged DeCobranca, or when
                            // ValidateEnderecoCobranca returns true for the user, an error is
                            // recorded and the jump to DONE skips every change.
                            if (user.Enderecos.Any(x => x.DeCobranca))
                            {
                                if (repUsuario.ValidateEnderecoCobranca(user))
                                {
                                    UError.AddMessage("Não foi possível alterar a categoria do usuário, pois não possui um endereço de cobrança válido!");
                                }
                            }
                            else
                            {
                                UError.AddMessage("Não foi possível alterar a categoria do usuário, pois não possui um endereço de cobrança válido!");
                            }

                            if (UError.HasErrors())
                                goto DONE;

                            // From here the user is in the new associate category, and the billing
                            // work below follows from that.
                            repUsuario.ChangeUsuarioToSocio(user, toCategoria, keepDoc);

                            // The latest annuity and its first active boleto beneficiary are used
                            // for any new billing.
                            var ultimaAnuidade = anuidadeDomain.GetLastAnuidade();
                            var beneficiarioCobranca = ultimaAnuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.StatusAtivo);

                            //estorna anuidade atual como cancelada caso ela exista e tenha creditos vinculados a ela
                            if (anuidadeAberta != null && anuidadeAberta.Cobranca != null)
                            {
                                var anuidadeAbertaCobranca = anuidadeAberta.Cobranca;
                                // When the current billing was paid and has a receivable, the user
                                // is updated and saved before that billing is cancelled.
                                if (anuidadeAbertaCobranca.StatusCobranca == StatusCobranca.Finalizada &&
                                anuidadeAbertaCobranca.Pagamento != null && anuidadeAbertaCobranca.Pagamento.Recebivel != null)
                                {
                                    repUsuario.Update(user);
                                    repUsuario.SaveChanges();
                                }
                                // The current-year billing is cancelled whether or not it was
                                // paid; its Observacoes note is written only if empty, and credit
                                // usage linked to it is deleted, which raises the remaining value
                                // UpdateCreditos sees for those credits.
                                anuidadeAbertaCobranca.StatusCobranca = StatusCobranca.Cancelada;
                                if (String.IsNullOrEmpty(anuidadeAbertaCobranca.Observacoes))
                                    anuidadeAbertaCobranca.Observacoes = "Cobrança cancelada automaticamente, pois usuário mudou de categoria e uma nova cobrança foi gerada.";

                                repUsuarioCreditoUtilizado.DeleteCreditoUtilizadoByCobrancaId(anuidadeAbertaCobranca.Id);
                                repCobranca.Update(anuidadeAbertaCobranca);
                            }

                            // Categories for which IsAgregadoOrResidenteOrCorrespondente is true
                            // get no new billing, though the cancellation above still applies.
                            if (repUsuario.IsAgregadoOrResidenteOrCorrespondente(toCategoria, false))
                                goto DONE;

                            // With no current-year annuity, or one whose year differs from the
                            // latest annuity's, a new annuity is generated with a single boleto;
                            // otherwise the existing annuity gets a new billing, except for
                            // category 6, which gets none.
                            if (anuidadeAberta == null || ultimaAnuidade.AnoAnuidade != anuidadeAberta.Anuidade.AnoAnuidade)
                            {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, ultimaAnuidade, user, 1, beneficiarioCobranca.Id, true, atendente);
                            }
                            else if (toCategoria != 6)
                            {
                                // The new billing replaces the cancelled one on the same annuity,
                                // and a boleto payment is attached using a cedente built from the
                                // latest annuity, the category and the net value.
                                cobrancaLiberacao = anuidadeDomain.PopulaCobranca(1, anuidadeAberta, toCategoria, TipoAssociacao.Profissional, true, unit, atendente);

                                anuidadeAberta.Cobranca = cobrancaLiberacao;
                                anuidadeAberta.CobrancaId = cobrancaLiberacao.Id;
                                anuidadeAberta.TokenCobranca = cobrancaLiberacao.TokenCobranca;

                                var cedenteCobrancaLiberacao = cobrancaDomain.CreateCedenteBoleto(ultimaAnuidade, toCategoria, cobrancaLiberacao.ValorLiquido);
                                cobrancaDomain.AddPagamentoBoleto(cobrancaLiberacao.Id, beneficiarioCobranca.BeneficiarioBoleto, cedenteCobrancaLiberacao, true);

                                // A billing whose net value is zero is finalized at once with
                                // TipoBaixa.Outros, which the result reports as
                                // CobrancaFinalizada.
                                if (cobrancaLiberacao.ValorLiquido == 0)
                                {
                                    GerenciadorFinanceiro.FinalizarCobranca(unit, cobrancaLiberacao, TipoBaixa.Outros, cobrancaLiberacao.ValorDesconto, cobrancaLiberacao.ValorLiquido, DateTime.Now);
                                }
                            }
                        }
                        else
                        {
                            UError.AddMessage("Não foi possível alterar a categoria do usuário. A nova categoria não é compatível com os dados do usuário ou é a mesma categoria atual!");
                        }

                        // Whenever the category differed, the associate path ends here; an
                        // unchanged associate category falls through to the same-category check
                        // below.
                        goto DONE;
                    }


                }

            // A non-associate change first deletes the current-year annuity and cancels its
            // billing with the given note, then switches the category.
            if (!toAssociado)
            {
                if (relNao == null || relNao.NaoAssociadoId != toCategoria)
                {
                    if (anuidadeAberta != null)
                    {
                        anuidadeDomain.DeleteAnuidadeAndCancelCobranca(anuidadeAberta, "Cobrança cancelada automaticamente, pois usuário associado mudou para não associado da GARNEZO.");
                    }

                    repUsuario.ChangeUsuarioToNaoSocio(user, toCategoria, especialidade, keepDoc);
                    goto DONE;
                }
            }

            // Reached only when the category is unchanged: a non-empty especialidade is still
            // saved on the open non-associate relation.
            if (String.IsNullOrEmpty(especialidade) == false &&
                relNao != null)
            {
                relNao.Especialidade = especialidade;
                repRelNaoAssociado.Update(relNao);
                repRelNaoAssociado.SaveChanges();
            }


            // Without an atendente an unchanged category is an error; with one, the call ends in
            // success, which lets a specialty-only update through.
            if (atendente == null) UError.AddMessage("A categoria atual é igual a categoria selecionada para alteração!");


            DONE:

            if (!UError.HasErrors())
            {
                // Saves the pending changes, then reads both relation lists through the UnitOfWork
                // repositories so the result reflects the relations as stored.
                repUsuario.SaveChanges();


                bool awaiting = false, uploadedFile = false;
                var listRel = unit.GetRepRelAssociados().GetListByUsuario(user.Id);
                var listRelNao = unit.GetRepRelNaoAssociados().GetListByUsuario(user.Id);
                rel = listRel.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                relNao = listRelNao.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                // UploadedFile is true when the current relation's category requires a document
                // and at least one of its first two document paths is set; the associate relation
                // is checked first.
                if (rel != null && rel.Associado.RequerDocumento)
                {
                    awaiting = !String.IsNullOrEmpty(rel.PathDocumentoComprobatorio) ||
                               !String.IsNullOrEmpty(rel.PathDocumentoComprobatorio2);
                }
                else if (relNao != null && relNao.NaoAssociado.RequerDocumento)
                {
                    uploadedFile = !String.IsNullOrEmpty(relNao.PathDocumentoComprobatorio) ||
                                   !String.IsNullOrEmpty(relNao.PathDocumentoComprobatorio2);
                }

                // AguadandoValidacaoGarnezo is true when either open relation is
                // AguardandoConfirmacao.
                return UMessage.SendSuccess(new SgunModels.Models.UsuarioCategoriaUpdateModel()
                {
                    AguadandoValidacaoGarnezo = (rel != null && rel.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.AguardandoConfirmacao) ||
                                               (relNao != null && relNao.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.AguardandoConfirmacao),
                    CobrancaFinalizada = cobrancaLiberacao != null && cobrancaLiberacao.ValorLiquido == 0,
                    UploadedFile = awaiting || uploadedFile
                });
            }

            return UMessage.SendErrors();
        }

        /// <summary>
        /// Returns true when either of two queries matches. The first, ret, needs an open associate
        /// category from 17 to 23 or an open non-associate category of 2, 4, 16 or 18, together
        /// with a DataValidacaoGarnezo on an open relation. The second needs an open associate
        /// relation plus a finalized annuity billing for the last annuity's year or the current
        /// year. The non-short-circuit | means both queries always run.
        /// </summary>
        public bool CheckIsAssociadoByUsuarioId(int usuarioId)
        {
            // The year is read once, outside the query expressions, and compared as a plain int
            // below.
            int anoA = repAnuidade.GetLastAnuidadeByCurrentYear().AnoAnuidade;
            var ret = repUsuario.Any(x => x.Id == usuarioId && 
                                          (x.RelUsuarioAssociado.FirstOrDefault(z => z.DataFim == null).AssociadoId >= 17 && 
                                          x.RelUsuarioAssociado.FirstOrDefault(z => z.DataFim == null).AssociadoId <= 23 ||

                                          x.RelUsuarioNaoAssociado.FirstOrDefault(z => z.DataFim == null).NaoAssociadoId == 2 ||
                                          x.RelUsuarioNaoAssociado.FirstOrDefault(z => z.DataFim == null).NaoAssociadoId == 4 ||

                                          x.RelUsuarioNaoAssociado.FirstOrDefault(z => z.DataFim == null).NaoAssociadoId == 18 ||
                                          x.RelUsuarioNaoAssociado.FirstOrDefault(z => z.DataFim == null).NaoAssociadoId == 16)
                                          && (x.RelUsuarioAssociado.FirstOrDefault(r => r.DataFim == null).DataValidacaoGarnezo != null ||
                                          x.RelUsuarioNaoAssociado.FirstOrDefault(r => r.DataFim == null).DataValidacaoGarnezo != null)
                                          );
            return repUsuario.Any(x => x.Id == usuarioId && (x.RelUsuarioAssociado.Any(y => y.DataFim == null) &&

                (x.Anuidades.Any(y => y.Anuidade.AnoAnuidade == anoA && y.Cobranca != null && y.Cobranca.StatusCobranca == StatusCobranca.Finalizada) ||
                x.Anuidades.Any(y => y.Anuidade.AnoAnuidade == DateTime.Now.Year && y.Cobranca != null && y.Cobranca.StatusCobranca == StatusCobranca.Finalizada))
                )) | ret;
        }
        /// <summary>
        /// Clears a user's pending event registrations before a category change. Registrations with
        /// no billing token are deleted; billings carrying a registration's token that are not
        /// Finalizada are set to Cancelada, and that registration is deleted too. Paid
        /// registrations stay, and a user with no relation yet is left untouched.
        /// </summary>
        public void DeletaInscricoesCobrancas(int usuarioId, bool toAssociado, int toCategoria)
        {
            Usuario user = repUsuario.GetUsuarioById(usuarioId);
            if (user.RelUsuarioAssociado.Any() == true || user.RelUsuarioNaoAssociado.Any())
            {
                bool isAssociado = repUsuario.IsAssociado(user);
                int categoria = repUsuario.GetCategoriaAssociacao(user);
                // E.g. an associate in category 3 asked to become associate 3 returns here, while
                // a move to associate 4 or to non-associate 3 continues.
                if (isAssociado == toAssociado && categoria == toCategoria)
                    return;
                var usuarioEventoIds = repUsuarioEvento.GetUsuarioEventoByLogin(user.Login).Select(x => x.Id).ToList();
                var inscricoes = repInscricao.Where(x => usuarioEventoIds.Contains(x.UsuarioEventoId)).ToList();
                if (inscricoes.Any())
                {
                    // Registrations with no token have no billing to cancel and are simply
                    // deleted.
                    var inscricoesEmAberto = inscricoes.Where(x => x.TokenCobranca == null).ToList();
                    if (inscricoesEmAberto.Any())
                    {
                        foreach (var inscricao in inscricoesEmAberto)
                        {
                            repInscricao.Delete(inscricao);
                        }
                        repInscricao.SaveChanges();
                    }
                    var inscricoesToken = inscricoes.Select(x => x.TokenCobranca).ToList();
                    var cobrancasAbertas = repCobranca.Where(x => inscricoesToken.Contains(x.TokenCobranca) && x.StatusCobranca != StatusCobranca.Finalizada).ToList();
                    if (cobrancasAbertas.Any())
                    {
                        foreach (var cobranca in cobrancasAbertas)
                        {
                            // The registration is matched back by token; a billing with no
                            // matching registration is still cancelled.
                            var inscricao = inscricoes.Where(x => x.TokenCobranca == cobranca.TokenCobranca).FirstOrDefault();
                            cobranca.StatusCobranca = StatusCobranca.Cancelada;
                            repCobranca.Update(cobranca);

                            if (inscricao != null)
                            {
                                repInscricao.Delete(inscricao);
                            }

                        }
                        repInscricao.SaveChanges();
                    }
                }
            }
        }

        #region Formação
        /// <summary>
        /// Applies each item through the single-item FormacaoAdd, which records failures in UError
        /// instead of throwing; if UError reports any error afterwards nothing is saved, otherwise
        /// one SaveChanges stores the whole list.
        /// </summary>
        public void AddFormacoes(Data.Entities.Usuario user, IEnumerable<Data.Entities.Formacao> formacoes)
        {
            try
            {
                foreach (var formacao in formacoes)
                {
                    FormacaoAdd(user, formacao);
                }
                if (UError.HasErrors())
                {
                    return;
                }
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Wraps AddFormacoes for callers that need a UMessage string: recorded errors become
        /// SendErrors, otherwise a fixed success text.
        /// </summary>
        public string FormacaoAdd(Data.Entities.Usuario user, IEnumerable<Data.Entities.Formacao> formations)
        {
            AddFormacoes(user, formations);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Lista de formações salva com sucesso!");
        }

        /// <summary>
        /// Items for which repFormacao.IsInvalid is true are not applied. Id 0 means new and is
        /// added to the user; any other id must match one of the user's own formations, whose
        /// fields are copied over, and an unknown id makes First throw, which becomes a UError
        /// message.
        /// </summary>
        public void FormacaoAdd(Data.Entities.Usuario user, Data.Entities.Formacao formation)
        {
            try
            {
                if (!repFormacao.IsInvalid(formation))
                {
                    if (formation.Id == 0)
                    {
                        user.Formacoes.Add(formation);
                    }
                    else
                    {
                        Data.Entities.Formacao formacao = user.Formacoes.First(x => x.Id == formation.Id);
                        formacao.Ano = formation.Ano;
                        formacao.Descricao = formation.Descricao;
                        formacao.Faculdade = formation.Faculdade;
                        formacao.FaculdadeId = formation.FaculdadeId;
                        formacao.Tipo = formation.Tipo;
                    }

                    repUsuario.Update(user);
                }

            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        #region Endereco
        public void AddEnderecos(Data.Entities.Usuario user, IEnumerable<Data.Entities.Endereco> enderecos)
        {
            try
            {
                // todrop is true when no address in the list is flagged DeCobranca; a billing
                // address is then chosen automatically below.
                var todrop = enderecos.Count(x => x.DeCobranca) == 0;
                // For logins of exactly 11 characters the list must hold exactly one Residencial
                // address; none, or two or more, records an error and nothing is applied.
                if (user.Login.Length == 11)
                {
                    if (enderecos.Count(x => x.Tipo == "Residencial") == 0)
                    {
                        UError.AddMessage("O usuário deve possuir pelo menos um endereço residencial.");
                    }
                    else if (enderecos.Count(x => x.Tipo == "Residencial") > 1) {
                        UError.AddMessage("O usuário deve possuir somente um endereço residencial.");
                    }
                }

                if (UError.HasErrors())
                    return;
                foreach (var endereco in enderecos)
                {
                    // With a single address it becomes the billing one; with several, every
                    // Residencial one does, e.g. Residencial plus Comercial flags only the
                    // Residencial. For 11-character logins that is exactly one address; for other
                    // logins it may be none or several.
                    if (todrop)
                    {
                        if (enderecos.Count() == 1) {
                            endereco.DeCobranca = true;
                        }

                        if (enderecos.Count() > 1 && endereco.Tipo == "Residencial") {
                            endereco.DeCobranca = true;
                        }
                    }
                    EnderecoAdd(user, endereco);
                }
                
                if (UError.HasErrors())
                {
                    return;
                }

                // Reached only when no error was recorded; UpdateRegionalFor is called before the
                // save, so its changes are stored together with the addresses.
                repUsuario.UpdateRegionalFor(user);
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Wraps AddEnderecos for callers that need a UMessage string.
        /// </summary>
        public string EnderecoAdd(Data.Entities.Usuario user, IEnumerable<Data.Entities.Endereco> enderecos)
        {
            AddEnderecos(user, enderecos);


            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Lista de endereços salva com sucesso!");
        }

        /// <summary>
        /// New addresses (Id 0) are appended; existing ones are found in the user's own collection
        /// by Id and overwritten field by field, so an Id the user does not own makes First throw
        /// and is recorded through UError.
        /// </summary>
        public void EnderecoAdd(Data.Entities.Usuario user, Data.Entities.Endereco endereco)
        {
            try
            {
                if (!repEndereco.IsInvalid(endereco))
                {
                    if (endereco.Id == 0)
                    {
                        user.Enderecos.Add(endereco);
                        repUsuario.Update(user);
                    }
                    else
                    {
                        Data.Entities.Endereco end = user.Enderecos.First(x => x.Id == endereco.Id);
                        end.Bairro = endereco.Bairro;
                        end.Cep = endereco.Cep;
                        end.Cidade = endereco.Cidade;
                        end.Complemento = endereco.Complemento;
                        end.DeCobranca = endereco.DeCobranca;
                        end.Pais = endereco.Pais;
                        end.Estado = endereco.Estado;
                        end.Logradouro = endereco.Logradouro;
                        end.Numero = endereco.Numero;
                        end.Tipo = endereco.Tipo;
                        end.IsPublic = endereco.IsPublic;
                    }

                    repUsuario.Update(user);
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        #region Email
        /// <summary>
        /// Same pattern as AddFormacoes: per-item failures go to UError, and any error after the
        /// loop skips the save.
        /// </summary>
        public void AddEmails(Data.Entities.Usuario user, IEnumerable<Data.Entities.Email> emails)
        {
            try
            {
                foreach (var email in emails)
                {
                    EmailAdd(user, email);
                }
                if (UError.HasErrors())
                {
                    return;
                }
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public string EmailAdd(Data.Entities.Usuario user, IEnumerable<Data.Entities.Email> emails)
        {
            AddEmails(user, emails);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Lista de emails salva com sucesso!");
        }

        /// <summary>
        /// Unlike addresses and phones, an existing email is passed straight to repEmail.Update
        /// instead of being copied onto the instance in user.Emails.
        /// </summary>
        public void EmailAdd(Data.Entities.Usuario user, Data.Entities.Email email)
        {
            try
            {
                if (!repEmail.IsInvalid(email))
                {
                    if (email.Id == 0)
                    {
                        user.Emails.Add(email);
                        repUsuario.Update(user);
                    }
                    else
                    {
                        repEmail.Update(email);
                    }
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        #region Telefone
        public string TelefoneAdd(Data.Entities.Usuario user, IEnumerable<Data.Entities.Telefone> tels)
        {
            AddTelefones(user, tels);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Lista de telefones adicionada com sucesso!");
        }
        /// <summary>
        /// Same pattern as AddFormacoes: per-item failures go to UError, and any error after the
        /// loop skips the save.
        /// </summary>
        public void AddTelefones(Data.Entities.Usuario user, IEnumerable<Data.Entities.Telefone> tels)
        {
            try
            {
                foreach (var tel in tels)
                {
                    // Numbers are normalized with Extensions.LimparTelefone before validation, so
                    // IsInvalid and the stored value both see the cleaned form.
                    tel.Numero = Extensions.LimparTelefone(tel.Numero);
                    TelefoneAdd(user, tel);
                }
                if (UError.HasErrors())
                {
                    return;
                }
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public void TelefoneAdd(Data.Entities.Usuario user, Data.Entities.Telefone telefone)
        {
            try
            {
                // Id 0 adds a new phone; otherwise the phone with that Id in the user's collection
                // is overwritten, and an unknown Id makes First throw, which becomes a UError
                // message.
                if (!repTelefone.IsInvalid(telefone))
                {
                    if (telefone.Id == 0)
                    {
                        user.Telefones.Add(telefone);
                    }
                    else
                    {
                        Data.Entities.Telefone tel = user.Telefones.First(x => x.Id == telefone.Id);
                        tel.Numero = telefone.Numero;
                        tel.TelefoneDDD = telefone.TelefoneDDD;
                        tel.TelefoneDDI = telefone.TelefoneDDI;
                        tel.Tipo = telefone.Tipo;
                        tel.AutorizaMensagem = telefone.AutorizaMensagem;
                        tel.IsPublic = telefone.IsPublic;
                    }

                    repUsuario.Update(user);
                }
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Método que faz a validação do arquivo comprobatório para liberar a liberação da inscrição evento e insere o motivo da reprovação
        /// </summary>
        /// <param name="user"></param>
        /// <param name="motivoReprovacao"></param>
        /// <param name="usuarioLogadoId"></param>
        /// <returns></returns>
        public string ValidaArquivoResidente(Data.Entities.Usuario user, string motivoReprovacao, int usuarioLogadoId)
        {
            string mesage = string.Empty;

            try
            {
                    // The open associate relation takes precedence; the non-associate one is
                    // reviewed only when there is no associate relation or its category needs no
                    // document. If neither needs one, no status changes, but the user is still
                    // saved and emailed.
                    var associado = user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                    var nAssociado = user.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();

                    if (associado != null && associado.Associado.RequerDocumento)
                    {
                        // An empty motivoReprovacao approves; anything else rejects and stores the
                        // reason.
                        mesage = GetMessageArquivoAssociado(ref associado, motivoReprovacao);
                    }
                    else if (nAssociado != null && nAssociado.NaoAssociado.RequerDocumento)
                    {
                        mesage = GetMessageArquivoNaoAssociado(ref nAssociado, motivoReprovacao);
                    }

                    // The reviewer's id and the current time are recorded on the user before
                    // saving.
                    user.LastModifiedByUsuarioId = usuarioLogadoId;
                    user.DataAlteracao = DateTime.Now;
                    repUsuario.Update(user);
                    repUsuario.SaveChanges();

                    // All of the user's email descriptions are joined, each followed by a
                    // semicolon, e.g. two emails give first;second;. With no emails nothing is
                    // sent; otherwise the message carries motivoReprovacao, which is empty on
                    // approval.
                    string email = string.Empty;

                    foreach (Data.Entities.Email emails in user.Emails)
                    {
                        email = email + emails.Descricao + ";";
                    }

                    if (!string.IsNullOrEmpty(email))
                    {
                        EmailUsuario emailSoci = new EmailUsuario(email, user.Nome);
                        emailSoci.EnviarValidacaoGarnezo(motivoReprovacao);
                    }
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess(mesage);
        }

        /// <summary>
        /// Clears one proof document from the current relation that requires documents, associate
        /// first: docNumber 1 or 2 picks which path is emptied, and any other value empties none.
        /// The validation status, date and rejection reason are reset either way, so the relation
        /// ends with no validation status.
        /// </summary>
        public string RemoveArquivo(Data.Entities.Usuario user, int residentId, int docNumber)
        {
            string mensagem = string.Empty;
            try
            {
                var associado = user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                var nAssociado = user.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();

                if (associado != null && associado.Associado.RequerDocumento)
                {
                    associado.DataValidacaoGarnezo = null;
                    if (docNumber == 1)
                    {
                        associado.PathDocumentoComprobatorio = null;
                    }
                    else if (docNumber == 2)
                    {
                        associado.PathDocumentoComprobatorio2 = null;
                    }

                    associado.ValidacaoGarnezo = null;
                    associado.MotivoReprovacao = null;
                }
                else if (nAssociado != null && nAssociado.NaoAssociado.RequerDocumento)
                {
                    nAssociado.DataValidacaoGarnezo = null;
                    if (docNumber == 1)
                    {
                        nAssociado.PathDocumentoComprobatorio = null;
                    }
                    else if (docNumber == 2)
                    {
                        nAssociado.PathDocumentoComprobatorio2 = null;
                    }

                    nAssociado.ValidacaoGarnezo = null;
                    nAssociado.MotivoReprovacao = null;
                }

                user.DataAlteracao = DateTime.Now;
                repUsuario.Update(user);
                repUsuario.SaveChanges();

                mensagem = "Remoção do documento concluía com sucesso.";
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
                return UMessage.SendErrors();
            }
            return UMessage.SendSuccess(mensagem);
        }

        /// <summary>
        /// Stamps DataValidacaoGarnezo with the current time, then approves when motivoReprovacao
        /// is null or empty, otherwise rejects and keeps the reason; the caller saves the change.
        /// </summary>
        private string GetMessageArquivoAssociado(ref RelUsuarioAssociado associado, string motivoReprovacao)
        {
            associado.DataValidacaoGarnezo = DateTime.Now;

            if (String.IsNullOrEmpty(motivoReprovacao))
            {
                associado.ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Aprovado;
                return "Aprovação do documento concluída com sucesso.";
            }
            else
            {
                associado.ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Reprovado;
                associado.MotivoReprovacao = motivoReprovacao;
                return "Reprovação do documento concluída com sucesso.";
            }
        }

        /// <summary>
        /// Same rules as GetMessageArquivoAssociado, applied to a non-associate relation.
        /// </summary>
        private string GetMessageArquivoNaoAssociado(ref RelUsuarioNaoAssociado nassociado, string motivoReprovacao)
        {
            nassociado.DataValidacaoGarnezo = DateTime.Now;

            if (String.IsNullOrEmpty(motivoReprovacao))
            {
                nassociado.ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Aprovado;
                return "Aprovação do documento concluída com sucesso.";
            }
            else
            {
                nassociado.ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.Reprovado;
                nassociado.MotivoReprovacao = motivoReprovacao;
                return "Reprovação do documento concluída com sucesso.";
            }
        }

        /// <summary>
        /// True if an open associate relation has a document path different from String.Empty, or
        /// an open non-associate relation whose category requires documents has one; the associate
        /// side does not check RequerDocumento.
        /// </summary>
        public bool ResidenteEnviouDocumento(int usuarioId)
        {
            Usuario user = repUsuario.GetUsuarioById(usuarioId);

            return
                user.RelUsuarioAssociado.Any(
                    x => x.PathDocumentoComprobatorio != String.Empty && !x.DataFim.HasValue) ||
                user.RelUsuarioNaoAssociado.Any(x => x.PathDocumentoComprobatorio != String.Empty && !x.DataFim.HasValue && x.NaoAssociado.RequerDocumento);
        }

        /// <summary>
        /// True when an open relation is Aprovado; as above, only the non-associate side is
        /// filtered by RequerDocumento.
        /// </summary>
        public bool DocumentoAprovado(int usuarioId)
        {
            Usuario user = repUsuario.GetUsuarioById(usuarioId);

            return
                user.RelUsuarioAssociado.Any(
                    x => x.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado && !x.DataFim.HasValue) ||
                user.RelUsuarioNaoAssociado.Any(
                    x => x.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado && !x.DataFim.HasValue && x.NaoAssociado.RequerDocumento);
        }

        /// <summary>
        /// Stores up to three uploaded document paths on the user's current relation that requires
        /// documents and marks it for review. At least one path must be non-empty, else the upload
        /// error is recorded. The success payload holds UrlPath followed by the first path, plus a
        /// confirmation text, so a call that sends only the second or third path gets UrlPath with
        /// nothing appended.
        /// </summary>
        public string GravaPathDocumento(Data.Entities.Usuario user, string pathDocumento,
            string pathDocumento2 = null, string pathDocumento3 = null)
        {
            try
            {
                if (!String.IsNullOrEmpty(pathDocumento) || !String.IsNullOrEmpty(pathDocumento2) || !String.IsNullOrEmpty(pathDocumento3))
                {
                        var associado = user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
                        var nAssociado = user.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();

                        // Category rows can be missing on the relation, so they are fetched by id
                        // before RequerDocumento is read below.
                        if (associado != null && associado.Associado == null)
                        {
                            associado.Associado = repAssociados.First(x => x.Id == associado.AssociadoId);
                        }

                        if (nAssociado != null && nAssociado.NaoAssociado == null)
                        {
                            nAssociado.NaoAssociado = repNaoAssociados.First(x => x.Id == nAssociado.NaoAssociadoId);
                        }

                        // The associate relation wins when both exist and require documents; if
                        // neither requires one, only the user is saved.
                        if (associado != null && associado.Associado.RequerDocumento)
                        {
                            GravaPathAssociado(ref associado, pathDocumento, pathDocumento2, pathDocumento3);
                        }
                        else if (nAssociado != null && nAssociado.NaoAssociado.RequerDocumento)
                        {
                            GravaPathNaoAssociado(ref nAssociado, pathDocumento, pathDocumento2, pathDocumento3);
                        }

                        repUsuario.Update(user);
                        repUsuario.SaveChanges();
                }
                else
                {
                    UError.AddMessage("Erro ao enviar documentação.");
                }
            }
            catch (Exception e)
            {
                UError.AddMessage("Erro ao enviar documentação.");
                UMessage.SendMessage(e.Message, UMessageType.Error);
            }

            if (UError.HasErrors())
                return UMessage.SendErrors();

            return UMessage.SendSuccess(new List<string>()
            {
                ConfigurationManager.AppSettings["UrlPath"] + pathDocumento,
                "Gravação do documento concluída com sucesso."
            });
        }

        /// <summary>
        /// A relation with no status, or one that was Reprovado or Aprovado, goes back to
        /// AguardandoConfirmacao. Only non-empty paths overwrite, so uploading document 2 keeps
        /// document 1. DataEnvioDocumento records the upload time, and the relation is saved
        /// through its own repository.
        /// </summary>
        private void GravaPathAssociado(ref RelUsuarioAssociado associado, string pathDocumento, string pathDocumento2,
            string pathDocumento3)
        {
            if (!associado.ValidacaoGarnezo.HasValue ||
                    associado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Reprovado ||
                    associado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado)
            {
                associado.ValidacaoGarnezo = Data.Entities.Global.ValidacaoGarnezo.AguardandoConfirmacao;
            }

            if (!String.IsNullOrEmpty(pathDocumento))
            {
                associado.PathDocumentoComprobatorio = pathDocumento;
            }

            if (!String.IsNullOrEmpty(pathDocumento2))
            {
                associado.PathDocumentoComprobatorio2 = pathDocumento2;
            }

            if (!String.IsNullOrEmpty(pathDocumento3))
            {
                associado.PathDocumentoComprobatorio3 = pathDocumento3;
            }

            associado.DataEnvioDocumento = DateTime.Now;

            repRelAssociado.Update(associado);
            repRelAssociado.SaveChanges();
        }

        /// <summary>
        /// Same rules as GravaPathAssociado, applied to the non-associate relation.
        /// </summary>
        private void GravaPathNaoAssociado(ref RelUsuarioNaoAssociado nassociado, string pathDocumento,
            string pathDocumento2, string pathDocumento3)
        {
            if (!nassociado.ValidacaoGarnezo.HasValue ||
                    nassociado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Reprovado ||
                    nassociado.ValidacaoGarnezo ==
                    Data.Entities.Global.ValidacaoGarnezo.Aprovado)
            {
                nassociado.ValidacaoGarnezo =
                    Data.Entities.Global.ValidacaoGarnezo.AguardandoConfirmacao;
            }

            if (!String.IsNullOrEmpty(pathDocumento))
            {
                nassociado.PathDocumentoComprobatorio = pathDocumento;
            }

            if (!String.IsNullOrEmpty(pathDocumento2))
            {
                nassociado.PathDocumentoComprobatorio2 = pathDocumento2;
            }

            if (!String.IsNullOrEmpty(pathDocumento3))
            {
                nassociado.PathDocumentoComprobatorio3 = pathDocumento3;
            }

            nassociado.DataEnvioDocumento = DateTime.Now;

            repRelNaoAssociado.Update(nassociado);
            repRelNaoAssociado.SaveChanges();
        }

        /// <summary>
        /// tipo 1 checks the associate categories and tipo 2 the non-associate ones, and any other
        /// tipo returns false; includeHidden passes true to GetAll. E.g. IsValidAssociacao(2, 7) is
        /// true only if non-associate category 7 is in that list.
        /// </summary>
        public bool IsValidAssociacao(int tipo, int categoria, bool includeHidden = false)
        {
            var associados = includeHidden ? repAssociados.GetAll(true) : repAssociados.GetAll();
            var naoAssociados = includeHidden ? repNaoAssociados.GetAll(true) : repNaoAssociados.GetAll();

            if (tipo == 1 && associados.Any(x => x.Id == categoria))
            {
                return true;
            }
            else if (tipo == 2)
            {
                return naoAssociados.Any(x => x.Id == categoria);
            }

            return false;
        }

        /// <summary>
        /// For each user GetAgregados returns, the open associate category is moved down by 16,
        /// e.g. 17 becomes 1 and 20 becomes 4. This reverses UpdateAssociacaoAgregados's mapping,
        /// except that a user who came from 5 lands on 4. Changes are saved once at the end, and an
        /// exception is recorded through UError.
        /// </summary>
        public void AtualizarAgregados()
        {
            try
            {
                repUsuario.GetAgregados().ToList().ForEach(u =>
                {
                    // First throws if a user has no open associate relation, which sends control
                    // to the catch before the save.
                    repUsuario.ChangeUsuarioToSocio(u, u.RelUsuarioAssociado.First(x => !x.DataFim.HasValue).AssociadoId - 16, false);
                });
                repUsuario.SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Refreshes the yearly data of users whose open associate relation is in category 2, 3 or
        /// 4 and whose DataAtualizacaoAnual is null or from a year before ano; ano 0 means the
        /// current year.
        /// </summary>
        public void AtualizarCategoriasAnual(int ano = 0)
        {
            try
            {
                if (ano == 0) ano = DateTime.Now.Year;
                int[] categorias = { 2, 3, 4 };
                repUsuario.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && (y.DataAtualizacaoAnual == null || y.DataAtualizacaoAnual.Value.Year < ano) && categorias.Contains(y.AssociadoId))).ToList().ForEach(u =>
                {

                    repUsuario.UpdateAssociacaoAnual(u);
                });
                repUsuario.SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        public void GenerateNewYear(int oldYear, int newYear)
        {
            try
            {
                _context.Database.ExecuteSqlCommand(@"
                                                    Insert into UsuarioAno ([Ano], [UsuarioId], [RelUsuarioAssociadoId], [RelUsuarioNaoAssociadoId], [RegionalId], [LiberacaoEventos], [LiberacaoBoleto])
                                                        SELECT @p1, [UsuarioId], 
                                                        [RelUsuarioAssociadoId], 
                                                        [RelUsuarioNaoAssociadoId], 
                                                        [RegionalId],
                                                        0,
                                                        0
                                                    FROM [UsuarioAno]                                                     
                                                    WHERE 
                                                        [Ano] = @p0 and 
                                                        UsuarioId not in (SELECT [UsuarioId] FROM [UsuarioAno] where Ano = @p1)",
                                                    oldYear, newYear);
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Builds an ApcUsuarioModel for a user: contact lists, current category, whether the
        /// registration for the event set in EventoLiberadoAPC is paid, and whether
        /// CheckIsAssociadoByUsuarioId passes.
        /// </summary>
        public SgunModels.Models.ApcUsuarioModel PreparaUsuarioApc(Data.Entities.Usuario user)
        {

            // The prefix is applied to the passed entity itself, so the caller's user object
            // changes too.
            if (!String.IsNullOrEmpty(user.PathFoto))
                user.PathFoto = ConfigurationManager.AppSettings["UrlPath"] + user.PathFoto;

            var associado = user.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();
            var notAssociado = user.RelUsuarioNaoAssociado.Where(x => !x.DataFim.HasValue).FirstOrDefault();

            var isLiberadoApc = false;
            isLiberadoApc = CheckIsAssociadoByUsuarioId(user.Id);


            int eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));

            // A registration counts as paid only if it has a non-empty token and the billing with
            // that token is Finalizada; otherwise inscricao is cleared and InscricaoPaga becomes
            // false.
            var inscricao = repInscricao.First(x => x.UsuarioEvento.LoginUsuario == user.Login && x.EventoId == eventoId && x.TokenCobranca != null && x.TokenCobranca != "");
            if (inscricao != null && repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca).StatusCobranca != StatusCobranca.Finalizada)
            {
                inscricao = null;
            } 

            var listTelefone = user.Telefones.ToList();
            var listEmail = user.Emails.ToList();
            var listEndereco = user.Enderecos.ToList();
            var listFormacao = user.Formacoes.ToList();
            // The years the user took part in are joined into one comma-separated string.
            var anosParticipados = String.Join(",", repInscricao.GetUsuarioAnosParticipados(user.Login));
            var eventoActual = repEvento.GetEventoById(eventoId);
            var anoCongressoLiberado = eventoActual.DataInicial.Year;

            // PathFoto gets a lastmod query string with the current time, so the URL differs on
            // each call. Category falls back from associate to non-associate, giving
            // TipoAssociacaoId 1, 2 or 0 and CategoriaId 0 when no relation is open. Empty lists
            // become null, social links appear only when marked public, and the mobile fields
            // become false and null when UsuarioMobile is missing.
            var userMod = new SgunModels.Models.ApcUsuarioModel
            {
                Nome = user.Nome,
                Login = user.Login,
                Guid = user.Guid,
                PathFoto = user.PathFoto + "?lastmod=" + DateTime.Now.ToString("ddMMyyyyhhmmss"),
                Categoria = associado != null ? associado.Associado.Tipo : notAssociado != null ? notAssociado.NaoAssociado.Tipo : null,
                TipoAssociacao = associado != null ? "Associado" : notAssociado != null ? "Não Associado" : " ---- ",
                InscricaoPaga = inscricao != null,
                TipoAssociacaoId = associado != null ? 1 : notAssociado != null ? 2 : 0,
                CategoriaId = associado != null ? associado.AssociadoId : notAssociado != null ? notAssociado.NaoAssociadoId : 0,
                SgunId = user.Id,
                Emails = listEmail.Any() ? ServiceUtils.ConvertChilds<List<SgunModels.Models.EmailModel>>(listEmail) : null,
                Telefones = listTelefone.Any() ? ServiceUtils.ConvertChilds<List<SgunModels.Models.TelefoneModel>>(listTelefone) : null,
                Enderecos = listEndereco.Any() ? ServiceUtils.ConvertChilds<List<SgunModels.Models.EnderecoModel>>(listEndereco) : null,
                Formacoes = listFormacao.Any() ? ServiceUtils.ConvertChilds<List<SgunModels.Models.FormacaoModel>>(listFormacao) : null,
                IsAdimplente = isLiberadoApc,
                Facebook = user.IsPublicFacebook ? user.Facebook : null,
                Twitter = user.IsPublicTwitter ? user.Twitter : null,
                Linkedin = user.IsPublicLinkedin ? user.Linkedin : null,
                Lattes = user.IsPublicLattes ? user.Lattes : null,
                AnosParticipados = anosParticipados,
                AnoCongressoLiberado = anoCongressoLiberado,
                PermiteCalendario = user.UsuarioMobile != null ? user.UsuarioMobile.PermitirCalendario : false,
                NotificacaoAula = user.UsuarioMobile != null ? user.UsuarioMobile.NotificacaoAula : (int?)null
            };

            return userMod;
        }

        /// <summary>
        /// Creates an empty UsuarioMobile only when none exists; failures surface as a new
        /// Exception carrying only the original message, as in the other mobile and profile methods
        /// below.
        /// </summary>
        public void CriaUsuarioMobile(Usuario user)
        {
            try
            {
                if(user.UsuarioMobile == null)
                {
                    user.UsuarioMobile = new UsuarioMobile();

                    repUsuario.Update(user);
                    repUsuario.SaveChanges();

                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Updates the calendar permission and NotificacaoAula on the existing UsuarioMobile, or
        /// creates one holding just those two values, and saves at once.
        /// </summary>
        public UsuarioMobile UpdatePermissaoCalendario(int usuarioId, Boolean permitir, int? minutos)
        {
            try
            {
                Usuario user = repUsuario.GetUsuarioById(usuarioId);

                if (user.UsuarioMobile != null)
                {
                    user.UsuarioMobile.PermitirCalendario = permitir;
                    user.UsuarioMobile.NotificacaoAula = minutos;
                    repUsuarioMobile.Update(user.UsuarioMobile);
                }
                else
                {
                    user.UsuarioMobile = new UsuarioMobile { PermitirCalendario = permitir, NotificacaoAula = minutos };
                    repUsuarioMobile.Add(user.UsuarioMobile);
                }

                repUsuarioMobile.SaveChanges();

                return user.UsuarioMobile;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the existing settings, or creates them with the defaults in
        /// CreatePremissaoCalendario.
        /// </summary>
        public UsuarioMobile GetOrCreatePermissaoCalendario(int usuarioId)
        {
            try
            {
                Usuario user = repUsuario.GetUsuarioById(usuarioId);

                if (user.UsuarioMobile == null)
                {
                    //Cria usuario mobile caso ainda não tenha nenhum registro.
                    return CreatePremissaoCalendario(user);
                }
                else
                    return user.UsuarioMobile;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same as the id overload, but for a user that is already loaded.
        /// </summary>
        public UsuarioMobile GetOrCreatePermissaoCalendario(Usuario user)
        {
            try
            {
                if (user.UsuarioMobile == null)
                {
                    //Cria usuario mobile caso ainda não tenha nenhum registro.
                    return CreatePremissaoCalendario(user);
                }
                else
                    return user.UsuarioMobile;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The defaults are PermitirCalendario true and NotificacaoAula 10, the same field the
        /// minutos argument of UpdatePermissaoCalendario sets; the record is added and saved
        /// immediately.
        /// </summary>
        public UsuarioMobile CreatePremissaoCalendario(Usuario user)
        {
            user.UsuarioMobile = new UsuarioMobile { PermitirCalendario = true, NotificacaoAula = 10 };
            repUsuarioMobile.Add(user.UsuarioMobile);

            repUsuarioMobile.SaveChanges();

            return user.UsuarioMobile;
        }

        /// <summary>
        /// Stores the device token and operating system, creating UsuarioMobile when it is missing;
        /// on an existing record the calendar settings keep their values.
        /// </summary>
        public UsuarioMobile SaveDeviceData(int usuarioId, string deviceToken, DeviceOperatingSystem sistemaOperacional)
        {

            try
            {
                Usuario user = repUsuario.GetUsuarioById(usuarioId);

                if (user.UsuarioMobile != null)
                {
                    user.UsuarioMobile.DeviceToken = deviceToken;
                    user.UsuarioMobile.SistemaOperacional = sistemaOperacional;
                    repUsuarioMobile.Update(user.UsuarioMobile);
                }
                else
                {
                    user.UsuarioMobile = new UsuarioMobile { DeviceToken = deviceToken, SistemaOperacional = sistemaOperacional };
                    repUsuarioMobile.Add(user.UsuarioMobile);
                }

                repUsuarioMobile.SaveChanges();

                return user.UsuarioMobile;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// new Guid throws FormatException on a malformed string; a user without UsuarioMobile
        /// gives null.
        /// </summary>
        public UsuarioMobile GetUsuarioMobileByUsuarioSgunGuid(string sgunGuid)
        {
            var user = repUsuario.First(x => x.Guid == new Guid(sgunGuid));
            return user.UsuarioMobile;
        }

        /// <summary>
        /// Only the name is copied from the model; its other fields are ignored here.
        /// </summary>
        public void UpdateGeral(SgunModels.Models.ApcUsuarioModel usuario)
        {
            try
            {
                Usuario user = repUsuario.GetUsuarioById(usuario.SgunId);
                user.Nome = usuario.Nome;

                repUsuario.Update(user);
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Copies the four social links, nulls included, but leaves their IsPublic flags unchanged.
        /// </summary>
        public void UpdateSocial(SgunModels.Models.ApcUsuarioModel usuario)
        {
            try
            {
                Usuario user = repUsuario.GetUsuarioById(usuario.SgunId);
                user.Facebook = usuario.Facebook;
                user.Lattes = usuario.Lattes;
                user.Twitter = usuario.Twitter;
                user.Linkedin = usuario.Linkedin;

                repUsuario.Update(user);
                repUsuario.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns null for an unknown login. Associates also get AnuidadePaga, checked only
        /// against the last annuity's year, and DocumentacaoAprovada, which is set only when their
        /// category requires documents; non-associates get neither.
        /// </summary>
        public SgunModels.Models.ProntMedUsuarioModel GetUsuarioForProntMed(string usuarioLogin)
        {
            try
            {
                var user = repUsuario.GetUsuarioByLogin(usuarioLogin);

                if(user != null)
                {
                    SgunModels.Models.ProntMedUsuarioModel usuarioProntMed = new SgunModels.Models.ProntMedUsuarioModel()
                    {
                        Nome = user.Nome,
                        Crm = user.Crm,
                        CrmUf = user.CrmUf,
                        IsAssociado = repUsuario.IsAssociado(user),
                        Categoria = repUsuario.GetNomeCategoriaAssociacao(user),
                        CategoriaId = repUsuario.GetCategoriaAssociacao(user)
                    };

                    if (usuarioProntMed.IsAssociado)
                    {
                        var associado = user.RelUsuarioAssociado.Where(x => x.DataFim == null).FirstOrDefault();

                        if (associado.Associado.RequerDocumento)
                            usuarioProntMed.DocumentacaoAprovada = associado.ValidacaoGarnezo == Data.Entities.Global.ValidacaoGarnezo.Aprovado;

                        var ultimaAnuidade = repAnuidade.GetLastAnuidade();
                        usuarioProntMed.AnuidadePaga = user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == ultimaAnuidade.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.Finalizada);
                    }

                    return usuarioProntMed;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Spends the user's credits of one type against an amount and returns how much they
        /// covered. Credits with no usage yet, or with a Valor above their used total, are taken in
        /// collection order, each recording a UsuarioCreditoUtilizado for the part it covers. E.g.
        /// remaining credits of 30 and 50 against 60: the first is used in full, leaving 30, the
        /// second gives 30 and keeps 20, and 60 is returned. With no eligible credit, nothing is
        /// saved and 0 is returned.
        /// </summary>
        public decimal UpdateCreditos(string login, decimal currentValueCategoria, TipoCredito tipoCredito, int? cobrancaId, string observacao = null)
        {
            decimal result = 0.00M;
            Usuario user = repUsuario.GetUsuarioByLogin(login);
            List<UsuarioCredito> userObjcts = user.Creditos.Where(x => (x.Valor > x.CreditoUtilizados.Sum(y => y.Valor) || x.CreditoUtilizados.Count == 0) && x.Tipo == tipoCredito).ToList();
            if (userObjcts.Count > 0)
            {
                foreach (UsuarioCredito objctCredit in userObjcts)
                {
                    // Remaining value of this credit: its Valor minus everything already used from
                    // it.
                    decimal currentValueCredit = objctCredit.CreditoUtilizados.Count > 0 ? objctCredit.Valor - objctCredit.CreditoUtilizados.Sum(x => x.Valor) : objctCredit.Valor;
                    // Once the amount reaches 0 the loop still visits the remaining credits but
                    // records nothing for them.
                    if (currentValueCategoria > 0)
                    {
                        // A credit no larger than what is left is used in full; otherwise only the
                        // rest of the amount is taken, and the credit keeps the difference.
                        if (currentValueCategoria >= currentValueCredit)
                        {
                            currentValueCategoria -= currentValueCredit;
                            result += currentValueCredit;
                            objctCredit.CreditoUtilizados.Add(new UsuarioCreditoUtilizado { CobrancaId = cobrancaId, Valor = currentValueCredit, Observacao = observacao });
                        }
                        else
                        {
                            result += currentValueCategoria;
                            objctCredit.CreditoUtilizados.Add(new UsuarioCreditoUtilizado { CobrancaId = cobrancaId, Valor = currentValueCategoria, Observacao = observacao });
                            currentValueCategoria = 0;
                        }
                    }
                }
                // A single save stores every usage record added in the loop.
                repUsuario.Update(user);
                repUsuario.SaveChanges();
            }

            return result;
        }

        public void UpdatePathPrint(int idUsuario, string pathPrint)
        {
            Usuario user = repUsuario.GetUsuarioById(idUsuario);
            user.PathPrint = pathPrint;
            repUsuario.Update(user);
            repUsuario.SaveChanges();
        }


        /// <summary>
        /// Suppresses finalization because the context has already been released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the context; the finalizer path leaves it alone,
        /// because at that point the context may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }

            }
            isDisposed = true;
        }
        /// <summary>
        /// Runs only if Dispose was never called, and calls Dispose(false), which does not touch
        /// the context.
        /// </summary>
        ~UsuarioDomain()
        {
            Dispose(false);
        }
    }
}
