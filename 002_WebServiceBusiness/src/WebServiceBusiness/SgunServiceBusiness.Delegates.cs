/*
 * Exposes service operations as functions over a UnitOfWork, so the caller supplies the unit and
 * runs the function. The largest one registers a user in the event set by the "EventoLiberadoAPC"
 * setting. It takes an existing user or creates one, and may switch the user's category. It can
 * then approve documentation, mark the annual fee paid, generate and settle its charge, and save
 * the event and course registrations. Smaller functions score profile completeness, change a
 * user's position and count open events and pending charges. Errors build up in UError and are
 * turned into the reply through UMessage.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using Business;
using System.Web;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Global;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using SgunModels.Models;
using System.Configuration;
using Business.Financeiro;
using System.Transactions;
using Business.Repositories;


namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Signature for running one of these functions by name with its request model; the
        /// functions below match its Func&lt;UnitOfWork, string&gt; parameter.
        /// </summary>
        public delegate string AsyncExecute(string methodName, object model, Func<UnitOfWork, string> func);

        /// <summary>
        /// Returns a closure, so nothing runs until the caller passes in a UnitOfWork; bza is the
        /// instance whose helpers (fee generation, category update, registration saving) the
        /// closure calls.
        /// </summary>
        public Func<UnitOfWork, string> OrphanBlockCaller(InscricaoSGEModel model, SgunServiceBusiness bza) => (unit) =>
        {
            // With automatic change detection off, edits to tracked entities are only seen if
            // marked explicitly, which is why the edits below go through Update. Detection is
            // switched back on before the final saves.
            unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
            var repUsuario = unit.GetRepUsuario();
            var repInscricao = unit.GetRepInscricao();
            var repRelAssociados = unit.GetRepRelAssociados();
            var repRelNaoAssociados = unit.GetRepRelNaoAssociados();
            var repEvento = unit.GetRepEvento();
            var domainUsuario = unit.GetUsuarioDomain();
            var domainEvento = unit.GetEventoDomain();
            var domainCobranca = unit.GetCobrancaDomain();
            var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
            Usuario usuario = null;

            // A non-positive UsuarioId means a new user must come from NovoUsuario; a positive one
            // must match an existing user.
            if (model.UsuarioId <= 0)
            {
                if (model.NovoUsuario == null)
                {
                    UError.AddMessage("UsuarioId ou NovoUsuario deve ser preenchido para a realização da inscrição.");
                }
                else
                {
                    var novoUsuario = model.NovoUsuario;
                    // Two separate checks: the user's own type and category (false), then the
                    // registration type and category (true). Either failure stops creation with
                    // its own message.
                    if (!domainUsuario.IsValidAssociacao(novoUsuario.TipoId, novoUsuario.CategoriaUsuarioId, false))
                    {
                        UError.AddMessage("Usuário não pode ser cadastrado pois o Tipo e/ou a Categoria são inválidos.");
                    }
                    else if (!domainUsuario.IsValidAssociacao(model.TipoInscricaoId, model.CategoriaInscricaoId, true))
                    {
                        UError.AddMessage("O Tipo e/ou Categoria de inscrição são inválidos.");
                    }
                    else
                    {
                        usuario = repUsuario.Add(novoUsuario, "");
                        // Fee generation is skipped only when the user's first association is
                        // agregado, residente or correspondente and documentation is not approved;
                        // any other association gets a fee straight away.
                        if (!UError.HasErrors() && usuario.RelUsuarioAssociado.Count() > 0)
                        {
                            if (!repUsuario.IsAgregadoOrResidenteOrCorrespondente(usuario.RelUsuarioAssociado.First().AssociadoId, false) ||
                                (repUsuario.IsAgregadoOrResidenteOrCorrespondente(usuario.RelUsuarioAssociado.First().AssociadoId, false) && model.DocumentacaoAprovada))
                                bza.GeraAnuidadeUsuario(unit, usuario, model.Atendente, "");
                        }
                    }
                }
            }
            else
            {
                usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                if (usuario == null)
                {
                    UError.AddMessage("Usuário não existente no SGun.");
                }
            }

            // Every later step needs a resolved user, so any earlier error goes straight to the
            // final SendErrors.
            if (!UError.HasErrors())
            {
                RelUsuarioAssociado associado = null;
                RelUsuarioNaoAssociado nassociado = null;
                var inscricao = new Inscricao();
                bool isAnuidadePaga = false;

                if (model.NovaCategoria != null)
                {
                    var novaCategoria = model.NovaCategoria;

                    // The combination TipoId 2 with CategoriaId 16, 17 or 19 is never applied,
                    // even when IsValidAssociacao accepts it.
                    if (!(novaCategoria.TipoId == 2 && (novaCategoria.CategoriaId == 16 || novaCategoria.CategoriaId == 17 || novaCategoria.CategoriaId == 19))
                        && domainUsuario.IsValidAssociacao(novaCategoria.TipoId, novaCategoria.CategoriaId, false))
                    {
                        var isAssociado = novaCategoria.TipoId == 1;

                        var associadoUpdateModel = new AssociadoUpdateModel()
                        {
                            IdTipo = novaCategoria.CategoriaId,
                            IdUsuario = usuario.Id,
                            IsAssociado = isAssociado,
                            KeepDocumentation = true,
                            UsuarioLogadoId = usuario.Id,
                            Atendente = model.Atendente
                        };

                        // KeepDocumentation is set so the category change keeps the documents
                        // already sent; the user is then reloaded so the relations reflect the
                        // update.
                        bza.UpdateAssociado(associadoUpdateModel);
                        usuario = repUsuario.GetUsuarioById(usuario.Id);

                        if (isAssociado)
                        {
                            // Relies on the update having left an open association (no DataFim);
                            // First throws if there is none.
                            var idAssociado =
                                usuario.RelUsuarioAssociado.Where(x => !x.DataFim.HasValue).First().AssociadoId;
                            if (model.DocumentacaoAprovada &&
                                repUsuario.IsAgregadoOrResidenteOrCorrespondente(idAssociado, false))
                                bza.ValidaArquivoResidente(usuario.Id, null, usuario.Id, model.Atendente);
                        }
                    }
                }
                // Saving here lets the lookups below see the category change.
                repEvento.SaveChanges();

                // Only the current relations (DataFim null) count; a user may have an associado
                // one, a não associado one, or neither.
                associado = repRelAssociados.Include("Associado").FirstOrDefault(x => x.UsuarioId == usuario.Id && x.DataFim == null);
                nassociado = repRelNaoAssociados.Include("NaoAssociado").FirstOrDefault(x => x.UsuarioId == usuario.Id && x.DataFim == null);

                var docIsOk = repEvento.IsDocOK(associado, nassociado);
                isAnuidadePaga = domainEvento.IsAnuidadePaga(usuario, eventoId, associado, nassociado);

                // Forcing approval only applies when documents are not already OK. The associado
                // relation takes precedence; the não associado one is used only if the first
                // branch does not match. Nothing changes unless that relation's type requires
                // documents.
                if (!docIsOk && model.DocumentacaoAprovada)
                {
                    if (associado != null && unit.GetAssociados().Any(x => x.Id == associado.AssociadoId && x.RequerDocumento))
                    {
                        associado.DataEnvioDocumento = DateTime.Now;
                        associado.DataValidacaoGarnezo = DateTime.Now;
                        associado.ValidacaoGarnezo = ValidacaoGarnezo.Aprovado;
                        repRelAssociados.Update(associado);
                    }
                    else if (nassociado != null && unit.GetNaoAssociados().Any(x => x.Id == nassociado.NaoAssociadoId && x.RequerDocumento))
                    {
                        nassociado.DataEnvioDocumento = DateTime.Now;
                        nassociado.DataValidacaoGarnezo = DateTime.Now;
                        nassociado.ValidacaoGarnezo = ValidacaoGarnezo.Aprovado;

                        repRelNaoAssociados.Update(nassociado);
                    }
                }

                if (!isAnuidadePaga && model.AnuidadePaga)
                {
                    usuario.AnuidadePaga = true;
                    repUsuario.Update(usuario);

                    isAnuidadePaga = true;
                    AnuidadeGerada anuidadeGerada = null;
                    var anuidades = unit.GetRepAnuidadeGerada().GetListAnuidadeGeradaByUsuarioId(usuario.Id).ToList();
                    // Count 0 short-circuits the test, so Last is never called on an empty list. A
                    // new fee is also generated when the newest fee (highest Id) is not for the
                    // current year, and the list is then reloaded to pick it up.
                    if (anuidades.Count() == 0 || anuidades.OrderBy(x => x.Id).Last().Anuidade.AnoAnuidade != DateTime.Now.Year)
                    {
                        bza.GeraAnuidadeUsuario(unit, usuario, model.Atendente, "");
                        anuidades = unit.GetRepAnuidadeGerada().GetListAnuidadeGeradaByUsuarioId(usuario.Id).ToList();
                        anuidadeGerada = anuidades.OrderBy(x => x.Id).Last();
                    }
                    else
                    {
                        anuidadeGerada = anuidades.OrderBy(x => x.Id).Last();
                    }

                    // Only a missing or unpaid charge is processed, so repeating the request does
                    // not bill a fee that is already paid.
                    if (anuidadeGerada.Cobranca == null || anuidadeGerada.Cobranca.StatusCobranca != StatusCobranca.Paga)
                    {
                        var gerenciadorPagamento =
                            new GerenciadorFinanceiro(unit)
                                .Para(anuidadeGerada, usuario, 1, model.Atendente)
                                .ComBoleto<Itau>();
                        // Settlement happens only when processing succeeded and the charge is
                        // still pending with a positive net value.
                        if (gerenciadorPagamento.Processar() && anuidadeGerada.Cobranca.ValorLiquido > 0 &&
                            anuidadeGerada.Cobranca.StatusCobranca == StatusCobranca.Pendente)
                        {
                            // DescontoAnuidade is recorded as the event part and the rest as the
                            // category part. With net 500 and discount 200, event gets 200 and
                            // category 300. With discount 700, the cap below gives event 500 and
                            // category 0, so neither part goes negative.
                            var valorCat = anuidadeGerada.Cobranca.ValorLiquido - model.DescontoAnuidade;
                            var valorEvt = model.DescontoAnuidade;
                            if (model.DescontoAnuidade > anuidadeGerada.Cobranca.ValorLiquido)
                            {
                                valorCat = 0;
                                valorEvt = anuidadeGerada.Cobranca.ValorLiquido;
                            }
                            gerenciadorPagamento.DarBaixaManual(valorEvt, valorCat, DateTime.Now, null, (OpcaoPagamento)model.FormaPagamento, model.Atendente);
                        }
                    }
                }

                repEvento.SaveChanges();

                // In this mode no registration is created; the request must find one that already
                // exists for this event and login.
                if (model.CobrarSomenteAnuidade)
                {
                    unit.GetContext().Configuration.AutoDetectChangesEnabled = true;
                    repEvento.SaveChanges();

                    // The null-conditional shows this repository's First returns null when nothing
                    // matches, which the check below turns into an error.
                    var idInscricao = repInscricao.First(
                            x => x.EventoId == eventoId && x.UsuarioEvento.LoginUsuario == usuario.Login)
                        ?.Id;
                    if (idInscricao == null)
                    {
                        UError.AddMessage("Inscrição não encontrada");
                    }

                    if (UError.HasErrors())
                        return UMessage.SendErrors();

                    return UMessage.SendSuccess(idInscricao);
                }
                else
                {

                    // The main event takes DescontoInscricao; each course in model.Cursos is
                    // registered the same way with no discount. Course results are not used, so
                    // their failures surface only through UError.
                    inscricao = bza.SaveInscricaoSGEAndFinalizaCobranca(eventoId, usuario, model, unit,
                        desconto: model.DescontoInscricao);

                    foreach (var cursoId in model.Cursos)
                    {
                        var result = bza.SaveInscricaoSGEAndFinalizaCobranca(cursoId, usuario, model, unit,
                            desconto: 0);
                    }

                    // Detection is re-enabled before the last save so property changes on tracked
                    // entities made along the way are picked up.
                    unit.GetContext().Configuration.AutoDetectChangesEnabled = true;
                    repEvento.SaveChanges();

                    if (UError.HasErrors())
                        return UMessage.SendErrors();

                    return UMessage.SendSuccess(inscricao.Id);
                }
            }

            // Reached when no user could be resolved or created.
            return UMessage.SendErrors();
        };

        /// <summary>
        /// model is the user id. The result is the share of fifteen profile checks the user passes,
        /// returned as an integer.
        /// </summary>
        public Func<UnitOfWork, string> GetProfileCheckPercentage(int model) => (unit) =>
        {
            var usuario =
                unit.GetRepUsuario().GetUsuarioById(model);

            if (usuario != null)
            {
                // Each Check is one criterion. The social check passes with any one of Facebook,
                // Twitter, Linkedin or Lattes. Phones of Tipo 0 and of Tipo 1 each need a number
                // with DDD and a number with DDI, checked separately.
                var eval =
                    ProfileChecker.Bind(usuario)
                        .Check(x => !(string.IsNullOrEmpty(x.Login)))
                        .Check(x => !string.IsNullOrEmpty(x.Nome))
                        .Check(x => !string.IsNullOrEmpty(x.NomeCracha))
                        .Check(x => x.DataNascimento > DateTime.MinValue)
                        .Check(x => !string.IsNullOrEmpty(x.EstadoCivil))
                        .Check(x => x.Sexo == "M" || x.Sexo == "F")
                        .Check(x => !String.IsNullOrWhiteSpace(x.PathFoto))
                        .Check(x => !String.IsNullOrWhiteSpace(x.Facebook) || !String.IsNullOrWhiteSpace(x.Twitter) ||
                                    !String.IsNullOrWhiteSpace(x.Linkedin) || !String.IsNullOrWhiteSpace(x.Lattes))
                        .Check(x => x.Formacoes.Any())
                        .Check(x => x.Emails.Any())
                        .Check(x => x.Telefones.Any(y => !string.IsNullOrWhiteSpace(y.TelefoneDDD) && !string.IsNullOrWhiteSpace(y.Numero) && y.Tipo == 0))
                        .Check(x => x.Telefones.Any(y => !string.IsNullOrWhiteSpace(y.TelefoneDDD) && !string.IsNullOrWhiteSpace(y.Numero) && y.Tipo == 1))
                        .Check(x => x.Telefones.Any(y => !string.IsNullOrWhiteSpace(y.TelefoneDDI) && !string.IsNullOrWhiteSpace(y.Numero) && y.Tipo == 0))
                        .Check(x => x.Telefones.Any(y => !string.IsNullOrWhiteSpace(y.TelefoneDDI) && !string.IsNullOrWhiteSpace(y.Numero) && y.Tipo == 1))
                        .Check(x => x.Enderecos.Any(y => y.Tipo == "Residencial"));

                // Convert.ToInt32 rounds to the nearest integer, half to even, rather than
                // truncating, when given a fractional value.
                return UMessage.SendSuccess(
                    Convert.ToInt32(eval.GetPercentSucceded()));
            }

            return UMessage.SendMessage("Usuário inválido", UMessageType.Warning);
        };

        #region usuario
        /// <summary>
        /// Metodo para troca de cargo na página de detalhes do usuário.
        /// </summary>
        public Func<UnitOfWork, string> UpdateCargoUsuario(CargoUsuarioModel model) => (unit) =>
            {
                // Any exception becomes a generic retry message, so errors during the duplicate
                // check, update or save are not passed to the caller.
                try
                {
                    var repCargoUsuario = unit.GetRepCargoUsuario();
                    // Builds the new position record from the model's matching properties.
                    var newCargoUsuario = ServiceUtils.ConvertChilds<CargoUsuario>(model);

                    //Se o usuário já tiver esse cargo com esta mesma data de início, conta como duplicado.
                    if (repCargoUsuario.First(
                            x => x.Cargo.Id == model.CargoId && x.DataIni == model.DataIni && x.UsuarioId == model.UsuarioId) != null)
                        return UMessage.SendMessage("O usuário já possui este cargo cadastrado com esta data de início.",
                            UMessageType.Warning);

                    // The user's open position (no DataFim) is closed on the new DataIni, so the
                    // periods join with no gap. This leaves one open position once the new one is
                    // added.
                    var currentRelCargoUsuario =
                        repCargoUsuario.First(
                            predicate: x => (x.DataFim == null && x.UsuarioId == model.UsuarioId));
                    if (currentRelCargoUsuario != null)
                    {
                        currentRelCargoUsuario.DataFim = newCargoUsuario.DataIni;
                        repCargoUsuario.Update(currentRelCargoUsuario);
                    }

                    // The close and the new record are saved together in one SaveChanges.
                    repCargoUsuario.Add(newCargoUsuario);
                    repCargoUsuario.SaveChanges();

                    return UMessage.SendSuccess("Cargo alterado com sucesso");
                }
                catch (Exception)
                {
                    return UMessage.SendMessage(
                        "Ocorreu um erro ao atualizar o cargo do usuário. Atualize a página e tente novamente.",
                        UMessageType.Wrong);
                }
            };

        /// <summary>
        /// model is the user's login. The result lists events whose internet registration is open
        /// and that the login has not joined, plus the count of charges still due.
        /// </summary>
        public Func<UnitOfWork, UsuarioEstatisticasModel> GetUsuarioEstatisticas(string model) => (unit) =>
        {
            var repUsuario = unit.GetRepUsuario();
            var responseModel = new UsuarioEstatisticasModel();

            var today = DateTime.Today;

            // Both comparisons are strict against today at midnight, so an event whose window
            // starts or ends exactly today is not listed.
            responseModel.EventosAbertos = unit.GetRepEvento()
                .Where(x => x.DataInicialInscricoesInternet < today && x.DataFinalInscricoesInternet > today && x.Inscricoes.All(y => y.UsuarioEvento.LoginUsuario != model))
                .Select(x => x.Descricao).ToList();
            // Any status other than Cancelada or Paga counts as pending.
            responseModel.NumberCobrancasPendentes =
                unit.GetRepCobranca()
                    .Where(x => x.StatusCobranca != StatusCobranca.Cancelada && x.StatusCobranca != StatusCobranca.Paga && x.UsuarioCobranca.LoginUsuario == model)
                    .Count();

            return responseModel;
        };
        #endregion
    }
}
