/*
 * Registers users for events through two service entry points. They share one flow: load the event
 * and the user, check vacancies, and resolve the user's price category. Each then copies the
 * user's name, phone, address and email into a UsuarioEvento snapshot, saves an Inscricao, and
 * builds and settles the payment when nothing is owed. Validation problems are collected in UError
 * and returned as the string from UMessage.SendErrors; a success message comes from the domain
 * save or from UMessage.SendSuccess. AddInscricao also checks duplicates, per-address vacancies,
 * category deadlines and required documents, while AddInscricaoMedicos takes an explicit category,
 * demands a full-discount coupon unless DarBaixa is set, and processes an existing registration
 * instead of creating another.
 */
using Business;
using Business.Domain;
using Business.Financeiro;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using SgunModels.Models;
using System;
using System.Linq;
using System.Net.Mail;
using System.Transactions;
using System.Web;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Self-registration of a user in an event, returning either the success message or the
        /// accumulated error messages as a string; each validation step below only runs when every
        /// earlier one added no error.
        /// </summary>
        public string AddInscricao(AddInscricaoModel model)
        {
            // The unit passed to the lambda supplies every repository and domain object used
            // below, so all reads and writes share it.
            return Execute<string>("AddInscricao", model, unit =>
                {
                    var messageSucess = "";
                    // Everything saved inside this scope joins one ambient transaction, which is
                    // committed only by scope.Complete near the end; any early return leaves the
                    // scope undisposed-without-Complete and the transaction is aborted.
                    using (var scope = new TransactionScope())
                    {
                        RepUsuario repUser = unit.GetRepUsuario();
                        EventoDomain eventDomain = unit.GetEventoDomain();
                        RepEvento repEvento = unit.GetRepEvento();

                        Evento evento = repEvento.GetEventoById(model.EventoId);
                        // Picks the event address chosen by the caller; stays null when EnderecoId
                        // matches none of the event's addresses, which disables both the
                        // per-address vacancy check and the address linking after the save.
                        var enderecoEvento = evento.EnderecosMultiplos.Where(x => x.Id == model.EnderecoId).FirstOrDefault();
                        Inscricao inscricaoToSave = null;
                        UsuarioEvento usuarioEvento = new UsuarioEvento();

                        Usuario user = repUser.GetUsuarioById(model.UsuarioId);
                        if (user == null)
                            UError.AddMessage("Usuário inválido.");

                        else
                        {
                            // Duplicate check is by event id and the login stored in the
                            // registration's UsuarioEvento snapshot, not by user id.
                            bool checkIns = unit.GetRepInscricao().Any(x => x.EventoId == evento.Id && (x.UsuarioEvento.LoginUsuario == user.Login));

                            if(checkIns)
                                UError.AddMessage("Usuário ja inscrito para este evento.");
                            else
                            {
                                // NumeroVagas of zero means no global limit; for example with
                                // NumeroVagas 100 and 100 existing registrations the event is
                                // reported as full.
                                if (evento.NumeroVagas > 0 && evento.NumeroVagas <= evento.Inscricoes.Count)
                                    UError.AddMessage("Vagas esgotadas.");

                                else
                                {
                                    // Per-address capacity is only checked when the event has
                                    // addresses and the requested one was found.
                                    if (((evento.EnderecosMultiplos.Count() > 0) && enderecoEvento != null && (enderecoEvento.Inscricoes.Count() >= enderecoEvento.NumeroVagas)))
                                        UError.AddMessage("Vagas esgotadas para esse endereço.");
                                    else
                                    {
                                        // Resolves the category/price deadline entry that applies
                                        // to this user for this event; its TipoAssociacao,
                                        // Categoria and Valor drive both the snapshot and the
                                        // amount charged.
                                        EventoCategoriaPrazo categoria = eventDomain.GetLastCategoriaToUsuario(user, evento);

                                        if (categoria == null)
                                            UError.AddMessage("Categoria inválida.");
                                        else
                                        {
                                            usuarioEvento.Nome = user.Nome;
                                            // Badge name falls back to the full name when the user
                                            // has none.
                                            usuarioEvento.NomeCracha = string.IsNullOrEmpty(user.NomeCracha) ? user.Nome : user.NomeCracha;
                                            usuarioEvento.LoginUsuario = user.Login;
                                            usuarioEvento.Crm = user.Crm;
                                            usuarioEvento.CrmUf = user.CrmUf;
                                            // Only a phone of type 0 is copied, so a user with
                                            // other phone types but no type 0 ends up with no
                                            // phone on the registration.
                                            var telefone = user.Telefones.FirstOrDefault(x => x.Tipo == 0); //id tipo telefone: 0 = celular
                                            // Convert.ToInt32 throws on non-numeric text such as
                                            // "1a" or an empty string, which is turned into a
                                            // user-facing error here instead of an exception.
                                            try
                                            {
                                                if (telefone != null)
                                                {
                                                    usuarioEvento.TelefoneDDI = Convert.ToInt32(telefone.TelefoneDDI);
                                                    usuarioEvento.TelefoneDDD = Convert.ToInt32(telefone.TelefoneDDD);
                                                    usuarioEvento.TelefoneNumero = telefone.Numero;
                                                }
                                            }
                                            catch
                                            {
                                                UError.AddMessage("O cadastro do Usuário possui um telefone inválido. Por favor corrija.");
                                                // Returning here skips scope.Complete, so nothing
                                                // written in this call is committed.
                                                return UMessage.SendErrors();
                                            }

                                            usuarioEvento.TipoAssociacao = categoria.TipoAssociacao;
                                            usuarioEvento.CategoriaAssociado = categoria.Categoria;
                                            // With no addresses an empty EnderecoEvento is used;
                                            // otherwise the billing address is converted, and when
                                            // that conversion yields null the first address is
                                            // converted instead.
                                            usuarioEvento.EnderecoEvento = user.Enderecos.Count == 0 ? new EnderecoEvento() : user.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoEvento>() == null ? user.Enderecos.FirstOrDefault().ConvertChilds<EnderecoEvento>() : user.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoEvento>();
                                            
                                            // The documentation check runs only when no coupon is
                                            // given; a false result means
                                            // VerificarPermissaoDocumentacao already recorded the
                                            // reason in UError. A true result may still have added
                                            // a message, which is caught by the HasErrors check
                                            // before commit.
                                            if (string.IsNullOrEmpty(model.Cupom) && !VerificarPermissaoDocumentacao(user.Id))
                                                return UMessage.SendErrors();
                                            

                                            if (usuarioEvento.EnderecoEvento == null)
                                            {
                                                UError.AddMessage("Usuário não possui um endereço de cobrança válido. Acesse o cadastro do usuário e selecione um endereço para cobrança.");
                                                return UMessage.SendErrors();
                                            }

                                            // Requires a deadline entry for the same association
                                            // type and category whose Prazo is today or later; for
                                            // example a Prazo of yesterday makes the user's
                                            // category ineligible.
                                            var prazoCompativel = evento.CategoriaPrazoEvento.FirstOrDefault(x => x.TipoAssociacao == categoria.TipoAssociacao && x.Categoria == categoria.Categoria && x.Prazo >= DateTime.Today);

                                            if (prazoCompativel == null)
                                            {
                                                UError.AddMessage("A Categoria do Usuário está fora do prazo para inscrição.");
                                                return UMessage.SendErrors();
                                            }
                                            // Clears the key carried over from the user's address
                                            // so the event address is not tied to that address
                                            // record.
                                            usuarioEvento.EnderecoEvento.Id = 0;
                                            // A placeholder address is stored when the user has no
                                            // e-mail; otherwise the first registered e-mail is
                                            // used.
                                            usuarioEvento.Email = user.Emails.Count == 0 ? "sem-email@email.com" : user.Emails.First().Descricao;

                                            // Gross and net values both start at the category
                                            // price; the domain save receives the coupon code and
                                            // may change the net value or discount from it.
                                            inscricaoToSave = new Inscricao
                                            {
                                                Evento = evento,
                                                EventoId = model.EventoId,
                                                CategoriaAssociado = categoria.Categoria,
                                                TipoAssociacao = categoria.TipoAssociacao,
                                                UsuarioEvento = usuarioEvento,
                                                ValorBruto = categoria.Valor,
                                                ValorLiquido = categoria.Valor,
                                                DataCadastro = DateTime.Now,
                                                CodigoIdentificadorCupom = model.Cupom,
                                                ReceberCrachaEmCasa = model.ReceberCrachaEmCasa,
                                                Inativa = false,
                                                CaegoriaResidente = model.CategoriaResidente,
                                                NecessidadeEspecial = model.NecessidadeEspecial
                                            };
                                            // The domain save's return value becomes the success
                                            // message unless a free registration overrides it
                                            // below.
                                            messageSucess = eventDomain.SaveInscricao(inscricaoToSave, true, unit);

                                            // Links the new registration to the chosen event
                                            // address so later per-address vacancy counts include
                                            // it.
                                            if (enderecoEvento != null)
                                            {
                                                enderecoEvento.Inscricoes.Add(inscricaoToSave);
                                                repEvento.Update(evento);
                                                repEvento.SaveChanges();
                                            }


                                            // A registration counts as free when the coupon gives
                                            // 100%, the net value is zero, or the matching current
                                            // deadline entry has a price of zero.
                                            if (inscricaoToSave.PorcentagemDescontoCupom == 100 || inscricaoToSave.ValorLiquido == 0 || evento.CategoriaPrazoEvento.Any(x=> x.Valor == 0 && x.TipoAssociacao == categoria.TipoAssociacao && x.Categoria == categoria.Categoria && x.Prazo >= DateTime.Today))
                                            {
                                                // Same filter as prazoCompativel above, which was
                                                // already checked to be non-null, so First finds an
                                                // entry here.
                                                var cat = evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == categoria.TipoAssociacao && x.Categoria == categoria.Categoria && x.Prazo >= DateTime.Today).First();
                                                inscricaoToSave.ValorLiquido = 0;
                                                // Builds the payment record for the free
                                                // registration as an Itau boleto through the fluent
                                                // financial manager.
                                                var pagamento = new GerenciadorFinanceiro(unit).Para(inscricaoToSave, user).ComBoleto<Itau>();

                                                // The confirmation e-mail is sent to all of the
                                                // user's addresses joined with ";", and the payment
                                                // is marked as e-mailed only when sending reports
                                                // success.
                                                if (pagamento.ShouldSendEmail())
                                                {
                                                    if (new EmailUsuario(string.Join(";", user.Emails.Select(x => x.Descricao).ToArray()), user.Nome).EnviarNotificaçãoInscricaoPaga(inscricaoToSave, user))
                                                        pagamento.SentEmail();
                                                }
                                                // Free registrations return the generic success
                                                // message instead of the one from the domain save.
                                                messageSucess = UMessage.SendSuccess(0);

                                                RepCupom repCupom = unit.GetRepCupom();
                                                // A gift annuity is granted only when a coupon was
                                                // used, that coupon is flagged GanhaAnuidade, and
                                                // the category deadline entry is flagged too; any
                                                // other coupon use settles the registration payment
                                                // directly.
                                                if (!string.IsNullOrEmpty(inscricaoToSave.CodigoIdentificadorCupom) && repCupom.GetCupomByCode(inscricaoToSave.CodigoIdentificadorCupom).GanhaAnuidade && cat.GanhaAnuidade)
                                                {
                                                    RepAnuidadeGerada repAnuidade = unit.GetRepAnuidadeGerada();
                                                    // Returns the id of the user whose annuity was
                                                    // generated from this registration's billing token,
                                                    // or 0 when none was.
                                                    int userIdAloca = GenerateAnuidadeBrindeToInscricaoByToken(unit, inscricaoToSave.TokenCobranca);

                                                    if (userIdAloca != 0)
                                                    {
                                                        var usersAloca = repAnuidade.GetListAnuidadeGeradaByUsuarioId(userIdAloca);
                                                        // Takes the user's generated annuity with the
                                                        // highest year as the gift to settle.
                                                        AnuidadeGerada anuidadeBrinde = usersAloca.OrderByDescending(x => x.Anuidade.AnoAnuidade).FirstOrDefault();

                                                        // Settles the full value of the active boleto
                                                        // belonging to that annuity's charge.
                                                        var BaixaAnuidadeBrinde = new GerenciadorFinanceiro(unit).ComBoleto<Itau>(unit.GetRepBoleto().First(x => x.Cobranca.Id == anuidadeBrinde.CobrancaId && x.Ativo));
                                                        BaixaAnuidadeBrinde.DarBaixaAutomaticoValorTotal(DateTime.Now, "Anuidade brinde por inscrição");
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(inscricaoToSave.CodigoIdentificadorCupom))
                                                {
                                                    pagamento.DarBaixaAutomaticoValorTotal(DateTime.Now, "Inscrição com cupom");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Errors recorded anywhere above, including documentation messages that
                        // did not block the flow, return the errors and leave the transaction
                        // uncommitted.
                        if (UError.HasErrors())
                            return UMessage.SendErrors();

                        scope.Complete();
                    }

                    return messageSucess;
                });
        }

        /// <summary>
        /// Checks whether the user's required documents allow registration, adding to UError a
        /// message naming the missing document. Returns false only in the category cases that
        /// reassign permissao; the other cases add a message but still return true, leaving the
        /// caller's later HasErrors check to stop the flow.
        /// </summary>
        private bool VerificarPermissaoDocumentacao(int id)
        {
            bool permissao = true;
            // Loads the user's status record, which carries the documentation flags and the
            // registration category examined below.
            var user = GetStatusUsuario(id);
            if (user.RequerDocumentacao)
            {
                // Nothing is checked when the user both sent documents and had them approved.
                if (!user.EnviouDocumentacao || !user.DocumentacaoAprovada)
                {
                    // Members and non-members use different category numberings, hence the two
                    // switch statements.
                    if (user.TipoAtual == EnumGlobalModel.TipoAssociacao.Socio)
                    {
                        var categoria = user.CategoriaCadastro;
                        switch (categoria)
                        {
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                                UError.AddMessage("Declaração da residência do ano vigente.");
                                // Inside this branch, documents were either not sent or not
                                // approved; for example, sent false but approved true gives
                                // permission, while approved false denies it.
                                permissao = user.RequerDocumentacao && user.DocumentacaoAprovada;
                                break;
                            // These categories only add a message, leaving permissao true.
                            case 17:
                                UError.AddMessage("Comprovante de quitação de anuidade de sua federada.");
                                break;
                            case 18:
                            case 19:
                            case 20:
                                UError.AddMessage("Declaração da residência do ano vigente.");
                                permissao = user.RequerDocumentacao && user.DocumentacaoAprovada;
                                break;
                            case 21:
                                UError.AddMessage("Comprovante de registro profissional.");
                                break;

                        }
                    }
                    else
                    {
                        var categoria = user.CategoriaCadastro;
                        switch (categoria)
                        {
                            case 1:
                                // Category 1 is denied unless documents are approved, and the
                                // message names the enrolment or tuition proof.
                                permissao = user.RequerDocumentacao && user.DocumentacaoAprovada;
                                UError.AddMessage("Declaração de matrícula da faculdade do ano vigente ou comprovante da mensalidade do mês vigente.");
                                break;
                            case 2:
                                UError.AddMessage("Comprovante de quitação de anuidade de sua federada.");
                                break;
                            case 3:
                            case 13:
                                // && binds before ||, so having paid the federation grants
                                // permission by itself even without approved documents.
                                permissao = user.RequerDocumentacao && user.DocumentacaoAprovada || user.PagouFebrasgo;
                                UError.AddMessage("Declaração da residência do ano vigente. ");
                                break;
                        }

                        // Any non-member category above 3 that has not produced a message yet, for
                        // example 5, gets the professional registration message; category 13
                        // already added one, so it is skipped. HasErrors looks at all of UError,
                        // so an earlier error elsewhere also suppresses this message.
                        if (user.CategoriaCadastro > 3 && !UError.HasErrors())
                            UError.AddMessage("Comprovante de registro profissional.");
                    }
                }
            }
            // Stays true unless one of the reassigning cases ran with unapproved documents.
            return permissao;
        }

        /// <summary>
        /// Registration path driven by explicit category data and a coupon or DarBaixa flag. When
        /// the user already has a registration for the event, it updates and processes that one
        /// instead of creating a new one.
        /// </summary>
        public string AddInscricaoMedicos(AddInscricaoModel model)
        {
            return Execute<string>("AddInscricaoMedicos", model, unit =>
            {
                // Only coupons with exactly this discount percentage are accepted for this path.
                int ONE_HUNDRED_PERCENT = 100;
                var messageSucess = "";
                RepUsuario repUser = unit.GetRepUsuario();
                EventoDomain eventDomain = unit.GetEventoDomain();

                RepAssociados repAssociado = unit.GetAssociados();
                RepNaoAssociados repNaoAssociado = unit.GetNaoAssociados();
                RepCobranca repCobranca = unit.GetRepCobranca();
                RepInscricao repInscricao = unit.GetRepInscricao();
                RepEvento repEvento = unit.GetRepEvento();
                // When DarBaixa is true, a missing coupon is allowed and the registration is
                // marked present, with a zero net value whenever a coupon code is also given.
                bool? darBaixa = model.DarBaixa;

                // The event is loaded before the transaction scope opens; its vacancy and category
                // data are read inside it.
                Evento evento = repEvento.GetEventoById(model.EventoId);


                using (var scope = new TransactionScope())
                {

                    Inscricao inscricaoToSave = null;
                    UsuarioEvento usuarioEvento = new UsuarioEvento();
                    Cupom cupom = null;
                    // Without a coupon code, cupom stays null, which the check further down
                    // rejects unless DarBaixa is true.
                    if (!string.IsNullOrEmpty(model.Cupom))
                        cupom = eventDomain.GetValidCupom(model.UsuarioId, model.EventoId, model.Cupom);

                    Usuario user = repUser.GetUsuarioById(model.UsuarioId);
                    if (user == null)
                        UError.AddMessage("Usuário inválido.");
                    else
                    {

                        if (evento.NumeroVagas > 0 && evento.NumeroVagas <= evento.Inscricoes.Count)
                            UError.AddMessage("Vagas esgotadas.");
                        else
                        {

                            if (cupom == null && !(bool)darBaixa)
                                UError.AddMessage("Código do Cupom inválido.");
                            else
                            {
                                // A valid coupon that does not give 100% is rejected, for example
                                // one giving 50%.
                                if (cupom != null && (cupom.DescontoPorPorcentagem != ONE_HUNDRED_PERCENT))
                                    UError.AddMessage("Para essa Inscrição só é permitido Cupom com 100% de desconto.");
                                else
                                {

                                    EventoCategoriaPrazo categoria = null;
                                    // An explicit category name is matched against the member or
                                    // non-member category tables by their Tipo text, depending on
                                    // the association type string; any other type string, or no
                                    // category, falls back to the user's own category.
                                    if (!string.IsNullOrEmpty(model.Categoria))
                                    {
                                        if (model.TipoAssociacao == "Sócio")
                                        {
                                            var categoriaInsc = repAssociado.First(x => x.Tipo == model.Categoria);
                                            // When several deadline entries match the category,
                                            // the last one in the event's list is used.
                                            categoria = evento.CategoriaPrazoEvento.Where(x => x.Categoria == categoriaInsc.Id && x.TipoAssociacao == TipoAssociacaoE.Socio).ToList().LastOrDefault();

                                        }
                                        else if (model.TipoAssociacao == "Não Sócio")
                                        {
                                            var categoriaInsc = repNaoAssociado.First(x => x.Tipo == model.Categoria);
                                            categoria = evento.CategoriaPrazoEvento.Where(x => x.Categoria == categoriaInsc.Id && x.TipoAssociacao == TipoAssociacaoE.NaoSocio).ToList().LastOrDefault();
                                        }
                                        else
                                        {
                                            categoria = eventDomain.GetLastCategoriaToUsuario(user, evento);
                                        }
                                    }
                                    else
                                    {
                                        categoria = eventDomain.GetLastCategoriaToUsuario(user, evento);
                                    }

                                    if (categoria == null)
                                        UError.AddMessage("Categoria inválida.");
                                    else
                                    {

                                        var quickModel = new EventoUsuarioModel();
                                        quickModel.EventoId = evento.Id;
                                        quickModel.Login = user.Login;

                                        // An existing registration for this login and event is
                                        // processed in place rather than duplicated.
                                        var quickInsc = repInscricao.GetInscricaoByUsuario(user.Login, evento.Id);
                                        if (quickInsc != null)
                                        {
                                            if (darBaixa == true)
                                            {

                                                // Presence is finally taken from the model below,
                                                // replacing the true set here.
                                                quickInsc.PresencaEvento = true;
                                                if (!string.IsNullOrWhiteSpace(model.Cupom))
                                                {
                                                    quickInsc.CodigoIdentificadorCupom = model.Cupom;
                                                    quickInsc.ValorLiquido = 0;
                                                }

                                                quickInsc.PresencaEvento = model.PresencaEvento;
                                            }

                                            var PagarInscriçãoDesktop = new GerenciadorFinanceiro(unit).Para(quickInsc, user).ComBoleto<Itau>();
                                            // Settlement and e-mail happen only when the payment
                                            // processing reports success.
                                            if (PagarInscriçãoDesktop.Processar())
                                            {
                                                PagarInscriçãoDesktop.DarBaixaAutomaticoValorTotal(DateTime.Now);
                                                if (PagarInscriçãoDesktop.ShouldSendEmail())
                                                {
                                                    if (new EmailUsuario(string.Join(";", user.Emails.Select(x => x.Descricao).ToArray()), user.Nome).EnviarNotificaçãoInscricaoPaga(quickInsc, user))
                                                        PagarInscriçãoDesktop.SentEmail();
                                                }
                                            }

                                            // Saves the changes to the existing registration
                                            // whether or not payment processing succeeded.
                                            repEvento.SaveChanges();
                                        }
                                        else
                                        {

                                            usuarioEvento.Nome = user.Nome;
                                            usuarioEvento.NomeCracha = string.IsNullOrEmpty(user.NomeCracha) ? user.Nome : user.NomeCracha;
                                            usuarioEvento.LoginUsuario = user.Login;
                                            usuarioEvento.Crm = user.Crm;
                                            usuarioEvento.CrmUf = user.CrmUf;
                                            // Unlike AddInscricao, the first phone of any type is
                                            // copied.
                                            var telefone = user.Telefones.FirstOrDefault();
                                            try
                                            {
                                                if (telefone != null)
                                                {
                                                    // Empty DDI or DDD strings become "0" so
                                                    // Convert.ToInt32 yields 0 instead of throwing;
                                                    // other non-numeric text still reaches the catch
                                                    // below.
                                                    usuarioEvento.TelefoneDDI = Convert.ToInt32(string.IsNullOrEmpty(telefone.TelefoneDDI) ? "0" : telefone.TelefoneDDI);
                                                    usuarioEvento.TelefoneDDD = Convert.ToInt32(string.IsNullOrEmpty(telefone.TelefoneDDD) ? "0" : telefone.TelefoneDDD);
                                                    usuarioEvento.TelefoneNumero = telefone.Numero;
                                                }
                                            }
                                            catch
                                            {
                                                UError.AddMessage("O cadastro do Usuário possui um telefone inválido. Por favor corrija.");
                                                return UMessage.SendErrors();

                                            }

                                            usuarioEvento.TipoAssociacao = categoria.TipoAssociacao;
                                            usuarioEvento.CategoriaAssociado = categoria.Categoria;
                                            usuarioEvento.EnderecoEvento = user.Enderecos.Count == 0 ? new EnderecoEvento() : user.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoEvento>() == null ? user.Enderecos.FirstOrDefault().ConvertChilds<EnderecoEvento>() : user.Enderecos.FirstOrDefault(x => x.DeCobranca).ConvertChilds<EnderecoEvento>();

                                            if (usuarioEvento.EnderecoEvento == null)
                                            {
                                                UError.AddMessage("Usuário não possui um endereço de cobrança válido. Acesse o cadastro do usuário e selecione um endereço para cobrança.");
                                                return UMessage.SendErrors();
                                            }

                                            // This path stores a different placeholder text when
                                            // the user has no e-mail.
                                            usuarioEvento.Email = user.Emails.Count == 0 ? "Sem e-mail" : user.Emails.First().Descricao;

                                            inscricaoToSave = new Inscricao
                                            {
                                                Evento = evento,
                                                EventoId = model.EventoId,
                                                CategoriaAssociado = categoria.Categoria,
                                                TipoAssociacao = categoria.TipoAssociacao,
                                                UsuarioEvento = usuarioEvento,
                                                ValorBruto = categoria.Valor,
                                                ValorLiquido = categoria.Valor,
                                                DataCadastro = DateTime.Now,
                                                CodigoIdentificadorCupom = darBaixa == true ? "" : model.Cupom,
                                                ReceberCrachaEmCasa = null,
                                                Inativa = false,
                                                PresencaEvento = model.PresencaEvento
                                            };
                                            // A save that records errors in UError is reported
                                            // below with a generic retry message.
                                            messageSucess = eventDomain.SaveInscricao(inscricaoToSave, true, unit);
                                            if (!UError.HasErrors())
                                            {
                                                if (darBaixa == true)
                                                {
                                                    if (!string.IsNullOrWhiteSpace(model.Cupom))
                                                    {
                                                        inscricaoToSave.CodigoIdentificadorCupom = model.Cupom;
                                                        inscricaoToSave.ValorLiquido = 0;
                                                    }
                                                    inscricaoToSave.PresencaEvento = true;
                                                }

                                                // A registration that is free after the coupon or
                                                // DarBaixa handling gets its payment record and
                                                // confirmation e-mail generated here; a paid one is
                                                // left with whatever the domain save produced.
                                                if (inscricaoToSave.PorcentagemDescontoCupom == 100 || inscricaoToSave.ValorLiquido == 0)
                                                {
                                                    inscricaoToSave.ValorLiquido = 0;
                                                    var repGeraCobranca = unit.GetCobrancaDomain();
                                                    var repPopulaCedente = unit.GetRepEventoCategoriaPrazo();
                                                    // Fills the boleto issuer data for the event's
                                                    // category and association type before the payment
                                                    // record is built.
                                                    repPopulaCedente.PopulaCedenteBoleto(inscricaoToSave.Evento, inscricaoToSave.CategoriaAssociado, inscricaoToSave.TipoAssociacao);
                                                    // First requires the event to have a boleto
                                                    // beneficiary entry.
                                                    var beneficiariosBoleto = unit.GetRepBeneficiariosBoletoEvento().First(x => x.EventoId == model.EventoId);
                                                    var pagamento = new GerenciadorFinanceiro(unit).Para(inscricaoToSave, user).ComBoleto<Itau>();

                                                    if (pagamento.ShouldSendEmail())
                                                    {
                                                        if (new EmailUsuario(string.Join(";", user.Emails.Select(x => x.Descricao).ToArray()), user.Nome).EnviarNotificaçãoInscricaoPaga(inscricaoToSave, user))
                                                            pagamento.SentEmail();
                                                    }

                                                    repEvento.SaveChanges();
                                                }
                                            }
                                            else
                                            {
                                                UError.AddMessage("Ocorreu erro na inscrição. Tente novamente.");
                                                return UMessage.SendErrors();
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }


                    // The scope is completed first, and errors recorded by then are still returned
                    // in place of the success message.
                    scope.Complete();
                    if (UError.HasErrors())
                        return UMessage.SendErrors();
                }

                // Holds the domain save's message, or an empty string when the
                // existing-registration path ran.
                return messageSucess;

            });
        }
    }
}
