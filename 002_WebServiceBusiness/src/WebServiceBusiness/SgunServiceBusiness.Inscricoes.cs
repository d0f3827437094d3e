/*
 * Exposes the service operations for event registrations: adding paid companions to a
 * registration, reading a sponsor's latest coupon lot, generating Itau boletos for open event
 * charges in bulk, editing or removing a registration, bulk-converting users into speaker
 * registrations with automatic settlement, and several read-only lookups. Every method passes its
 * work as a lambda to Execute along with its own name and input, and the lambda's return value
 * becomes the method's result. Inside the lambda, repositories and domain objects are taken from
 * the unit, and errors are collected in the shared UError state rather than thrown. Between steps
 * the code checks UError.HasErrors and replies through UMessage.SendErrors or SendSuccess. The
 * payment flows build a GerenciadorFinanceiro, pick a provider-specific manager, call Processar,
 * optionally settle the charge, and send an email.
 */
using Business;
using Business.Domain;
using Business.Financeiro;
using Business.Financeiro.ServicosBoleto;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        #region Acompanhante

        /// <summary>
        /// Adiciona os acompanhantes
        /// Efetua a cobrança para estes acompanhantes
        /// </summary>
        public string AddAcompanhantes(AddAcompanhantesModel model)
        {
            // Execute receives the method name and the model, runs the lambda with a unit of work,
            // and returns the lambda's string result to the caller.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                // Nothing is committed unless scope.Complete runs, and it only runs on the success
                // path. Cancelling the previous companion charge, creating the new charge, paying
                // it and saving companions therefore all roll back together when any error path
                // returns before Complete.
                using (var scope = new System.Transactions.TransactionScope())
                {
                    string response = string.Empty;
                    var repInscricao = unit.GetRepInscricao();
                    var repUsuario = unit.GetRepUsuario();
                    var repAcompanhante = unit.GetRepAcompanhante();
                    var eventoDomain = unit.GetEventoDomain();
                    var cobrancaDomain = unit.GetCobrancaDomain();
                    var repBoleto = unit.GetRepBoleto();
                    var repCobranca = unit.GetRepCobranca();

                    var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);

                    if (inscricao == null)
                    {
                        // Only records the error. The else branch is skipped, and control reaches
                        // the HasErrors check at the end, which returns the errors.
                        UError.AddMessage("Inscrição inválida.");
                    }
                    else
                    {
                        // The user is resolved by the login stored on the registration's event
                        // user. It is used both to create the charge and to address the payment
                        // notification.
                        var usuario = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);
                        var evento = inscricao.Evento;

                        // Exactly one beneficiary may be chosen. For example, boleto 3 with card 0
                        // passes and takes the boleto path, while 3 with 5, or 0 with 0, is
                        // rejected. Whichever value is not positive sends the flow to the card
                        // branch below.
                        if (model.BeneficiarioBoletoEventoId > 0 && model.BeneficiarioCartaoEventoId > 0
                            || model.BeneficiarioBoletoEventoId == 0 && model.BeneficiarioCartaoEventoId == 0)
                        {
                            UError.AddMessage("Beneficiario Boleto ou Beneficiario Cartão inválidos.");
                        }

                        if (!UError.HasErrors())
                        {
                            // Starts as an empty instance. Only the boleto path overwrites it, so
                            // the card path and a failed boleto both return this empty object on
                            // success.
                            RetornoPagamento retorno = new RetornoPagamento();
                            Cobranca cobranca;

                            // The charge of the last companion in the collection is treated as the
                            // current companions charge.
                            if (inscricao.Acompanhantes != null && inscricao.Acompanhantes.Any())
                            {
                                var cobrancaAcompanhantes = repCobranca.GetCobrancaById(inscricao.Acompanhantes.Last().CobrancaId);

                                // An unpaid previous charge is cancelled so the new one replaces
                                // it. An approved charge is left untouched, so money already
                                // received is never cancelled here.
                                if (cobrancaAcompanhantes != null && cobrancaAcompanhantes.StatusCobranca != StatusCobranca.Aprovado)
                                {
                                    cobrancaAcompanhantes.StatusCobranca = StatusCobranca.Cancelado;
                                    cobrancaAcompanhantes.Observacoes = "Alteração em acompanhantes.";
                                    cobrancaAcompanhantes.DataAtualizacao = DateTime.Now;

                                    repCobranca.Update(cobrancaAcompanhantes);
                                }
                            }

                            // Builds a new charge for the companions in the request. It runs after
                            // the cancellation so that both changes are saved by the SaveChanges
                            // call that follows.
                            cobranca = cobrancaDomain.CreateCobrancaForAcompanhantes(inscricao, usuario, model);

                            // Persists the cancellation and the new charge before the boleto is
                            // read by cobranca.Id on the boleto path.
                            repCobranca.SaveChanges();

                            if (model.BeneficiarioBoletoEventoId > 0)
                            {
                                var boleto = repBoleto.GetBoletoByCobrancaId(cobranca.Id);

                                // The sandbox flag comes from the boleto's own beneficiary and is
                                // passed only to the PagSeguro manager. Itau takes just the
                                // boleto.
                                var sandbox = boleto.BeneficiarioBoleto.IsSandbox;

                                GerenciadorFinanceiro gerenciadorFinanceiro = new GerenciadorFinanceiro(unit);
                                PagamentoBoleto gerenciador = null;

                                // Selects the provider from the beneficiary: PagSeguro gets the
                                // sandbox flag and the client hash from the request, and any other
                                // beneficiary uses Itau.
                                if(boleto.BeneficiarioBoleto.IsPagSeguro)
                                {
                                    gerenciador = gerenciadorFinanceiro.ComBoleto<Pagseguro>(boleto, sandbox, model.HashPagseguro);
                                }
                                else
                                {
                                    gerenciador = gerenciadorFinanceiro.ComBoleto<Itau>(boleto);
                                }
                                                                
                                // The payment return is copied only when processing succeeds, and
                                // the property read depends on the provider. On failure retorno
                                // keeps its empty value.
                                if (gerenciador.Processar())
                                {
                                    retorno = boleto.BeneficiarioBoleto.IsPagSeguro ? gerenciador.RetornoPagamentoPagSeguro : gerenciador.RetornoPagamento;
                                }

                                // The notification goes out only when the manager asks for it.
                                // SentEmail is called only when the send reports success, so a
                                // failed send is not marked as sent.
                                if (gerenciador.ShouldSendEmail())
                                {
                                    // All of the user's email addresses are joined with ';' into a
                                    // single recipient string.
                                    if (new EmailUsuario(string.Join(";", usuario.Emails.Select(x => x.Descricao)?.ToArray()), usuario.Nome).EnviarNotificaçãoAcompanhantesPago(inscricao, usuario))
                                    {
                                        gerenciador.SentEmail();
                                    }
                                }
                            }
                            else
                            {
                                GerenciadorFinanceiro gerenciadorFinanceiro = new GerenciadorFinanceiro(unit);
                                // The card is built from the new charge. Its beneficiary is the
                                // first active card beneficiary of the event, not the id given in
                                // the request, which was used only to choose this path.
                                var cartao = new Cartao(cobranca);
                                cartao.Ativo = true;
                                cartao.BeneficiarioCartao = inscricao.Evento.BeneficiariosCartaoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioCartao;
                                cartao.OpcaoPagamento = OpcaoPagamento.Cartao;
                                cartao.CedenteCartao = ServiceUtils.ConvertChilds<CedenteCartao>(model.CedenteCartao);
                                cartao.DataTransacao = DateTime.Now;
                                PagamentoCartao gerenciador = null;

                                if (cartao.BeneficiarioCartao.IsPagSeguro)
                                {
                                    // The cardholder data is converted again for the manager, and
                                    // the security code travels as a separate argument next to it.
                                    // PagSeguro also gets the sandbox flag and the client hash.
                                    gerenciador = gerenciadorFinanceiro.ComCartao<Business.Financeiro.ServicosCartao.PagSeguro>(cartao, ServiceUtils.ConvertChilds<CedenteCartao>(model.CedenteCartao), model.CedenteCartao.CodigoSeguranca, cartao.BeneficiarioCartao.IsSandbox, model.HashPagseguro);
                                }
                                else
                                {
                                    gerenciador = gerenciadorFinanceiro.ComCartao<Cielo>(cartao, ServiceUtils.ConvertChilds<CedenteCartao>(model.CedenteCartao), model.CedenteCartao.CodigoSeguranca);
                                }

                                // The boolean result is not used on this path. Success is judged
                                // afterwards by UError, which Processar is expected to fill on
                                // failure.
                                gerenciador.Processar();

                                if (!UError.HasErrors())
                                {
                                    // Settles the charge only when processing left no errors, so a
                                    // declined card is never marked as paid.
                                    gerenciador.DarBaixa("Baixa pagamento com cartão.");
                                }

                                if (gerenciador.ShouldSendEmail())
                                {
                                    if (new EmailUsuario(string.Join(";", usuario.Emails.Select(x => x.Descricao)?.ToArray()), usuario.Nome).EnviarNotificaçãoAcompanhantesPago(inscricao, usuario))
                                    {
                                        gerenciador.SentEmail();
                                    }
                                }
                            }

                            if (!UError.HasErrors())
                            {
                                // Companions are stored, linked to the new charge, only after
                                // payment succeeded. Completing the scope afterwards commits every
                                // step of this call together.
                                eventoDomain.SaveAcompanhantes(inscricao, model.Acompanhantes, cobranca.Id);
                                scope.Complete();

                                return UMessage.SendSuccess(retorno);
                            }
                        }
                    }

                    if (UError.HasErrors())
                    {
                        // Returning here skips scope.Complete, so all changes made in this call
                        // are rolled back.
                        return UMessage.SendErrors();
                    }
                }

                // Reached when neither the success return nor the error return ran. The scope is
                // not completed here either.
                return UMessage.SendErrors();
            });
        }

        #endregion

        #region Cupom

        public LastLoteCupomModel GetLastLoteCupom(GelLastLoteCupomModel model)
        {
            // Finds the most recently issued coupon for the given event and sponsor. Its
            // identifier is split into a three-character prefix and the single character that
            // follows it.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var cupons = unit.GetRepCupom()
                    .Where(x => x.EventoId == model.EventoId && x.ResponsavelCupomId == model.ResponsavelId);

                // Ordering by issue date descending and taking the first row picks the latest lot.
                // With no coupons, the result is null and the defaults below apply.
                var cupom = cupons.OrderByDescending(x => x.DataEmissao).FirstOrDefault();

                // Worked example: an identifier "ABC7..." gives Sigla "ABC" and Numero '7'. With
                // no coupon, Numero is the character '0' and Sigla is empty.
                return new LastLoteCupomModel()
                {
                    Numero = cupom == null ? '0' : cupom.CodigoIdentificador[3],
                    Sigla = cupom == null ? "" : cupom.CodigoIdentificador.Substring(0, 3),
                };
            });
        }

        #endregion

        #region Cobranca

        public string SaveBoletoParaCobrancaEmAbertoInscricoes()
        {
            // Batch job with no input: it generates an Itau boleto for up to 50 open charges whose
            // origin is "Eventos", all inside a single transaction scope.
            return Execute(MethodBase.GetCurrentMethod().Name, null, unit =>
            {
                using (var scope = new TransactionScope())
                {
                    var repUsuario = unit.GetRepUsuario();
                    var repCobranca = unit.GetRepCobranca();
                    var repInscricao = unit.GetRepInscricao();

                    // Take(50) caps the work done per call. Only charges still in the Aberto
                    // status are picked up.
                    var cobrancas = repCobranca.Where(x => x.StatusCobranca == StatusCobranca.Aberto && x.OrigemCobranca == "Eventos").Take(50).ToList();

                    foreach (var cobranca in cobrancas)
                    {
                        // Each charge is handled independently. Any exception on one charge is
                        // swallowed, and the loop moves on to the next.
                        try
                        {
                            var inscricao = repInscricao.GetInscricaoByTokenCobranca(cobranca.TokenCobranca);
                            var usuario = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);

                            // A charge is processed only when both its registration and the
                            // registration's user are found.
                            if (inscricao != null && usuario != null)
                            {
                                GerenciadorFinanceiro gerenciador = new GerenciadorFinanceiro(unit);

                                // Para binds the registration, user, boleto option and no
                                // attendant to the manager. ComBoleto<Itau>() then builds the
                                // boleto manager, and Processar generates the boleto. Its result
                                // is not checked.
                                gerenciador
                                .Para(inscricao, usuario, (int)OpcaoPagamento.Boleto, null)
                                .ComBoleto<Itau>().Processar();
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    // The scope is completed whatever happened to the individual charges, so
                    // successful charges are committed even when others failed.
                    scope.Complete();

                    // The same success message is returned regardless of how many charges were
                    // actually processed.
                    return UMessage.SendSuccess("Forma de pagamento boleto criado com sucesso para as cobranças.");
                }
            });
        }

        #endregion

        #region Inscrição

        /*
        public string SaveFormaPagamentoInscricao(UpdateInscricaoModel model)
        {
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                using (var scope = new System.Transactions.TransactionScope())
                {
                    var repInscricao = unit.GetRepInscricao();
                    var repUsuario = unit.GetRepUsuario();
                    var repCobranca = unit.GetRepCobranca();
                    var repBoleto = unit.GetRepBoleto();
                    var repEvento = unit.GetRepEvento();
                    var eventoDomain = unit.GetEventoDomain();
                    var cobrancaDomain = unit.GetCobrancaDomain();

                    if (model.FormaPagamento == OpcaoPagamento.Boleto)
                    {
                        if (model.BeneficiarioBoletoEventoId <= 0)
                        {
                            UError.AddMessage("Erro na inscrição: parâmetros inválidos.");
                        }
                    }
                    else
                    {
                        if (model.BeneficiarioCartaoId <= 0 || model.QuantidadeParcelas <= 0)
                        {
                            UError.AddMessage("Erro na inscrição: parâmetros inválidos.");
                        }
                    }

                    if (model.EventoId <= 0 || model.UsuarioId <= 0)
                    {
                        UError.AddMessage("Erro na inscrição: parâmetros inválidos.");
                    }

                    var usuario = repUsuario.GetUsuarioById(model.UsuarioId);

                    if (usuario == null)
                    {
                        UError.AddMessage("Usuário inválido.");
                    }

                    var evento = repEvento.GetEventoById(model.EventoId);

                    if (evento == null)
                    {
                        UError.AddMessage("Evento inválido.");
                    }
                    else
                    {
                        var beneficiarioBoleto = evento.BeneficiariosBoletoEvento.First(x => x.StatusAtivo).BeneficiarioBoleto;

                        if (model.BeneficiarioBoletoEventoId == 0)
                        {
                            model.BeneficiarioBoletoEventoId = evento.BeneficiariosBoletoEvento.First(x => x.StatusAtivo).BeneficiarioBoletoId;
                        }

                        if (model.BeneficiarioCartaoId == 0)
                        {
                            model.BeneficiarioCartaoId = evento.BeneficiariosCartaoEvento.First(x => x.StatusAtivo).BeneficiarioCartaoId;
                        }

                        if (model.TokenCobranca == Guid.Empty.ToString())
                        {
                            model.TokenCobranca = null;
                        }
                    }

                    if (!UError.HasErrors())
                    {
                        var inscricao = repInscricao.GetInscricaoByEventoIdAndLoginUsuario(model.EventoId, usuario.Login);
                        var cobrancaQuitada = repCobranca.GetCobrancaQuitadaByToken(model.TokenCobranca);
                        int codigoRetorno = 0;

                        if (cobrancaQuitada != null || inscricao != null)
                        {
                            UError.AddMessage("Erro na geração da cobrança. Cobrança existente");
                        }
                        else
                        {

                            inscricao = CreateInscricao(model, eventoDomain, usuario, evento);

                            if (!UError.HasErrors())
                            {
                                int.TryParse((inscricao.CategoriaAssociado.ToString() + ((int)inscricao.TipoAssociacao).ToString()), out codigoRetorno);
                            }
                        }

                        if (!UError.HasErrors())
                        {
                            var gerenciadorFinanceiro = new GerenciadorFinanceiro(unit);

                            GerenciadorPagamento gerenciador;
                            PagamentoBoleto gerenciadorBoleto = null;
                            PagamentoCartao gerenciadorCartao = null;

                            if (model.FormaPagamento == OpcaoPagamento.Boleto)
                            {
                                gerenciador = gerenciadorFinanceiro.Para(inscricao, usuario, (int)OpcaoPagamento.Boleto, null).ComBoleto<Itau>();
                                gerenciadorBoleto = (PagamentoBoleto)gerenciador;
                            }
                            else
                            {
                                if (model.CedenteCartao == null)
                                {
                                    UError.AddMessage("Modelo do Cedente de cartão inválido.");
                                    return UMessage.SendErrors();
                                }

                                gerenciador = gerenciadorFinanceiro.Para(inscricao, usuario, model.FormaPagamento == OpcaoPagamento.Boleto ? (int)OpcaoPagamento.Boleto : (int)OpcaoPagamento.Cartao, null);
                                gerenciadorCartao = (PagamentoCartao)gerenciador;
                            }

                            bool sandbox;

                            if (model.FormaPagamento == OpcaoPagamento.Boleto)
                            {
                                var boleto = repBoleto.GetBoletoByCobrancaId(((PagamentoBoleto)gerenciador).CobrancaId);
                                sandbox = boleto.BeneficiarioBoleto.IsSandbox;
                            }
                            else
                            {
                                if (gerenciadorCartao.CobrancaType == CobrancaType.Inscricoes)
                                {
                                    sandbox = evento.BeneficiariosCartaoEvento.First(x => x.StatusAtivo && x.BeneficiarioCartao.BeneficiarioCartaoType == BeneficiarioCartaoType.Evento).BeneficiarioCartao.IsSandbox;
                                }
                                else
                                {
                                    sandbox = repCobranca.GetCobrancaById(gerenciadorCartao.CobrancaId).BeneficiarioCartao.IsSandbox;
                                }
                            }

                            #region Baixa Itau/Pagseguro
                            
                            if (model.FormaPagamento == OpcaoPagamento.Boleto)
                            {
                                gerenciadorBoleto.TryProcessarWithoutErrors(out RetornoPagamento retorno);

                                if (retorno != null)
                                {
                                    var inscricaoModel = new SaveInscricaoBaixaModel
                                    {
                                        CodigoRetorno = codigoRetorno,
                                        EventoId = model.EventoId,
                                        Descricao = string.Empty,
                                        Ativo = true,
                                        IncricaoId = inscricao.Id,
                                        CobrancaId = gerenciadorBoleto.CobrancaId,
                                        DataBaixa = DateTime.Now,
                                        TipoBaixa = TipoBaixa.Automatica,
                                        ListaServicosIds = new List<int>(),
                                    };

                                    eventoDomain.SaveBaixaInscricao(inscricaoModel);

                                    if (evento.LiberarPresenca)
                                    {
                                        var baixaUyMailserver = gerenciadorBoleto.TentaDarBaixaUyMailserver(inscricao.DataCadastro, "Participante");
                                        inscricao.MsgErro = baixaUyMailserver.Mensagem;
                                        repInscricao.Update(inscricao);
                                    }

                                    UError.RemoveAllMessages();
                                }

                                if (gerenciadorBoleto.ShouldSendEmail())
                                {
                                    if (new EmailUsuario(string.Join(";", usuario.Emails.Select(x => x.Descricao)?.ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                    {
                                        gerenciadorBoleto.SentEmail();
                                    }
                                }                                
                            }
                            else
                            {
                                gerenciadorCartao.Processar();

                                if (!UError.HasErrors())
                                {
                                    gerenciadorCartao.DarBaixa("Participante");

                                    if (UError.HasErrors())
                                    {
                                        var errors = UError.GetMessages();
                                        var resultStr = String.Join(Environment.NewLine, errors);
                                        inscricao.MsgErro = resultStr;
                                        repInscricao.Update(inscricao);
                                        UError.RemoveAllMessages();
                                    }

                                    repInscricao.Update(inscricao);

                                    if (gerenciadorCartao.ShouldSendEmail())
                                    {
                                        if (new EmailUsuario(string.Join(";", usuario.Emails.Select(x => x.Descricao)?.ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                        {
                                            gerenciadorCartao.SentEmail();
                                        }
                                    }
                                }
                            }

                            #endregion

                        }
                    }

                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    scope.Complete();

                    return UMessage.SendSuccess("Inscrição criada com sucesso.");
                }
            });
        }
        */

        public string RemoveInscricao(int model)
        {
            // The model is the registration id. The domain delete reports problems through UError,
            // which decides the response.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var eventoDomain = unit.GetEventoDomain();
                eventoDomain.DeleteInscricao(model);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Inscrição removida com sucesso");
                }

                return UMessage.SendErrors();
            });
        }

        public string UpdateInscricao(InscricaoModel model)
        {
            // Rebuilds the registration entity from the request and saves it. Companion limits,
            // the address, the category and CRM uniqueness are reconciled first, and the event's
            // edit deadline is checked before anything is written.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var repEvento = unit.GetRepEvento();
                var repAcompanhante = unit.GetRepAcompanhante();

                // Category ids come from converting the associate or non-associate relation. Each
                // becomes null when its conversion yields null, and these ids are used below to
                // pick the category.
                model.UsuarioEvento.CategoriaAssociadoId = ServiceUtils.ConvertChilds<Associado>(model.UsuarioEvento.RelUsuarioAssociado)?.Id;
                model.UsuarioEvento.CategoriaNaoAssociadoId = ServiceUtils.ConvertChilds<NaoAssociado>(model.UsuarioEvento.RelUsuarioNaoAssociado)?.Id;

                // Counts the companions already registered under this user's registration for this
                // event.
                var inscritos = repAcompanhante.Where(x => x.Inscricao.UsuarioEvento.LoginUsuario == model.UsuarioEvento.LoginUsuario && x.Inscricao.EventoId == model.EventoId);

                // The allowed companion count cannot go below the companions already stored. For
                // example, 3 stored companions with AcompanhantesRestantes 2 is rejected, and the
                // user must delete companions first.
                if (model.AcompanhantesRestantes < inscritos.Count())
                {
                    return UMessage.SendMessage("Exclua os acompanhantes caso deseje reduzir a quantidade de acompanhantes permitidos.", UMessageType.BadRequest);
                }

                List<string> errors = new List<string>();
                // The entity is built from the request, not loaded from the database, so the
                // update writes the values carried by the model.
                var inscricao = ServiceUtils.ConvertChilds<Inscricao>(model);

                // When the badge goes to the user's home, the request address is used, or an empty
                // one when none was sent. Otherwise any address is replaced by an empty one.
                if(model.ReceberCrachaEmCasa)
                {
                    inscricao.UsuarioEvento.EnderecoEvento = model.UsuarioEvento.EnderecoEvento == null ? new EnderecoEvento() : ServiceUtils.ConvertChilds<EnderecoEvento>(model.UsuarioEvento.EnderecoEvento);                    
                }
                else
                {
                    inscricao.UsuarioEvento.EnderecoEvento = new EnderecoEvento();
                }
                
                // The associate category wins, then the non-associate category, and 0 when neither
                // is set. For example, associate null and non-associate 12 gives 12.
                inscricao.CategoriaAssociado = model.UsuarioEvento.CategoriaAssociadoId.HasValue ? model.UsuarioEvento.CategoriaAssociadoId.Value : model.UsuarioEvento.CategoriaNaoAssociadoId.HasValue ? model.UsuarioEvento.CategoriaNaoAssociadoId.Value : 0;

                inscricao.UsuarioEvento.Nome = model.UsuarioEvento.Nome;

                inscricao.UsuarioEvento.NomeCracha = model.UsuarioEvento.NomeCracha;

                /*
                inscricao.PessoaJuridica = ConvertToPessoaJuridica(model.PessoaJuridica);
                */

                if (model.UsuarioEvento.Crm != null)
                {
                    // The CRM is checked against other registrations of the same event, passing
                    // this registration's charge token.
                    if (repInscricao.ExisteCrm(model.UsuarioEvento.Crm, model.EventoId, inscricao.TokenCobranca))
                    {
                        // On a conflict the CRM and its state are cleared and a warning is
                        // collected. The update still goes ahead and reports success with the
                        // warnings attached.
                        inscricao.UsuarioEvento.Crm = null;
                        inscricao.UsuarioEvento.CrmUf = "";
                        errors.Add("O CRM informado pertence à outro participante.");
                    }
                    else
                    {
                        inscricao.UsuarioEvento.Crm = model.UsuarioEvento.Crm;
                        inscricao.UsuarioEvento.CrmUf = model.UsuarioEvento.CrmUf;
                    }
                }

                var evento = repEvento.GetEventoById(model.EventoId);

                var dataLimit = evento.DataLimiteAcompanhantes;

                // The companion deadline also closes editing of the whole registration. Because
                // the check comes before Update, nothing is saved once the deadline has passed.
                if (DateTime.Now > dataLimit)
                {
                    return UMessage.SendMessage("O prazo para edição expirou.", UMessageType.BadRequest);
                }

                repInscricao.Update(inscricao);

                // The address is written separately only when it already has an id, so the empty
                // replacement addresses created above are not updated here.
                if (inscricao.UsuarioEvento.EnderecoEvento != null && inscricao.UsuarioEvento.EnderecoEvento.Id > 0)
                {
                    unit.GetRepEnderecoEvento().Update(inscricao.UsuarioEvento.EnderecoEvento);
                }

                if (errors.Count > 0)
                    return UMessage.SendSuccess(new List<string> { "Inscrição atualizada com sucesso, porém algumas configurações de internet não foram aplicadas." }.Concat(errors).ToList());

                return UMessage.SendSuccess("Inscrição atualizada com sucesso.");
            });
        }
        #endregion

        #region Inscricao Importacao

        public string AtualizaInscricoesUsuarios(AtualizaInscricoesUsuariosModel model)
        {
            // Bulk import: for each user given by Guid, it creates or converts that user's
            // registration in the configured congress of the given year into the speaker category.
            // It then issues and settles an Itau boleto and saves after each user. No transaction
            // scope is used, so users already saved stay saved when a later one fails.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                try
                {
                    var repInscricao = unit.GetRepInscricao();
                    var repUsuario = unit.GetRepUsuario();
                    var repEvento = unit.GetRepEvento();
                    var eventoDomain = unit.GetEventoDomain();
                    var cobrancaDomain = unit.GetCobrancaDomain();
                    var repCobranca = unit.GetRepCobranca();
                    var repAssociados = unit.GetAssociados();
                    var repNaoAssociados = unit.GetNaoAssociados();
                    // Every registration and charge touched by this import is stamped with this
                    // attendant name.
                    string atendente = "importacao";

                    // The setting is a comma-separated list of event ids. An entry that is not
                    // numeric makes Convert.ToInt32 throw, and the outer catch turns that into an
                    // error.
                    int[] ids = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();

                    // The event is the first listed event whose start date falls in the requested
                    // year.
                    var evento = repEvento
                                    .Include(new[] { "CategoriaPrazoEvento" })
                                    .FirstOrDefault(x => x.DataInicial.Year == model.EventoAno && ids.Contains(x.Id));

                    // new Guid throws on a malformed string, so a single bad Guid aborts the whole
                    // import through the outer catch.
                    Guid[] usuariosGuids = Array.ConvertAll(model.UsuariosGuids, id => new Guid(id));

                    var usuarios = repUsuario
                                .Include(new[] { "RelUsuarioAssociado", "RelUsuarioNaoAssociado", "Telefones", "Enderecos", "Emails" })
                                .Where(x => usuariosGuids.Contains(x.Guid))
                                .OrderBy(x => x.Nome)
                                .ToList();

                    var inscricoesEvento = repInscricao.Where(x => x.EventoId == evento.Id);

                    // Speaker pricing rows are category 16 for non-associates, ordered by deadline
                    // with the latest first.
                    var prazosPalestrante = evento.CategoriaPrazoEvento
                                .OrderByDescending(x => x.Prazo)
                                .Where(x => x.Categoria == 16 && x.TipoAssociacao == TipoAssociacaoE.NaoAssociado);

                    // Takes the second latest deadline when more than one exists, otherwise the
                    // only one. For example, deadlines in June, March and January give the March
                    // row.
                    var prazoPalestrante = prazosPalestrante.Count() > 1 ? prazosPalestrante.ElementAt(1) : prazosPalestrante.FirstOrDefault();

                    foreach (var usuario in usuarios)
                    {
                        try
                        {
                            var usuarioEvento = new UsuarioEvento();
                            Cobranca cobranca = null;
                            var inscricao = inscricoesEvento.FirstOrDefault(x => x.UsuarioEvento.LoginUsuario == usuario.Login && x.EventoId == evento.Id);

                            // Converts an existing registration that is not yet in the speaker
                            // category. Registrations already in that category fall through to the
                            // last branch.
                            if (inscricao != null && inscricao.CategoriaAssociado != prazoPalestrante.Categoria)
                            {
                                inscricao.ReceberCrachaEmCasa = false;

                                if (!string.IsNullOrWhiteSpace(inscricao.TokenCobranca))
                                {
                                    cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);

                                    // The category description is taken from the associate table,
                                    // falling back to the non-associate table. It is used only in
                                    // the charge note.
                                    string tipoCategoria = !string.IsNullOrEmpty(repAssociados.First(x => x.Id == inscricao.CategoriaAssociado)?.Tipo)
                                        ? repAssociados.First(x => x.Id == inscricao.CategoriaAssociado).Tipo
                                        : repNaoAssociados.First(x => x.Id == inscricao.CategoriaAssociado).Tipo;

                                    // The note records the old association type and category. For
                                    // example: "Categoria alterada de NaoAssociado - Residente
                                    // para Palestrante".
                                    cobranca.Observacoes = string.Format("Categoria alterada de {0} - {1} para Palestrante", inscricao.TipoAssociacao.ToString(), tipoCategoria);
                                    cobranca.Atendente = atendente;
                                }

                                inscricao.Atendente = atendente;

                                // With no charge or an unpaid charge, the price is reset to the
                                // speaker price with a net value of 0.
                                if (cobranca == null || cobranca.StatusCobranca != StatusCobranca.Aprovado)
                                {
                                    inscricao.CodigoIdentificadorCupom = null;
                                    inscricao.TipoAssociacao = prazoPalestrante.TipoAssociacao;
                                    inscricao.CategoriaAssociado = prazoPalestrante.Categoria;
                                    inscricao.ValorBruto = prazoPalestrante.Valor;
                                    inscricao.ValorLiquido = 0;
                                    repInscricao.UpdateNoSave(inscricao);
                                }
                                else if (cobranca.StatusCobranca == StatusCobranca.Aprovado)
                                {
                                    inscricao.CodigoIdentificadorCupom = null;
                                    inscricao.TipoAssociacao = prazoPalestrante.TipoAssociacao;
                                    inscricao.CategoriaAssociado = prazoPalestrante.Categoria;
                                    repInscricao.UpdateNoSave(inscricao);
                                }
                            }
                            else if (inscricao == null)
                            {
                                // A new registration is built from the user's profile, and the
                                // badge name falls back to the full name when blank.
                                usuarioEvento.Nome = usuario.Nome;
                                usuarioEvento.NomeCracha = string.IsNullOrEmpty(usuario.NomeCracha) ? usuario.Nome : usuario.NomeCracha;
                                usuarioEvento.LoginUsuario = usuario.Login;
                                usuarioEvento.Crm = usuario.Crm;
                                usuarioEvento.CrmUf = usuario.CrmUf;

                                var telefone = usuario.Telefones.FirstOrDefault();

                                if (telefone != null)
                                {
                                    // A blank DDI or DDD becomes "0" before parsing. A value that
                                    // is non-numeric but not blank also ends up as 0 because of
                                    // TryParse.
                                    if (string.IsNullOrWhiteSpace(telefone.TelefoneDDI))
                                    {
                                        telefone.TelefoneDDI = "0";
                                    }

                                    if (string.IsNullOrWhiteSpace(telefone.TelefoneDDD))
                                    {
                                        telefone.TelefoneDDD = "0";
                                    }

                                    int ddi = 0;
                                    int ddd = 0;
                                    int.TryParse(telefone.TelefoneDDI, out ddi);
                                    int.TryParse(telefone.TelefoneDDD, out ddd);

                                    usuarioEvento.TelefoneDDI = ddi;
                                    usuarioEvento.TelefoneDDD = ddd;
                                    usuarioEvento.TelefoneNumero = telefone.Numero;
                                }

                                usuarioEvento.TipoAssociacao = prazoPalestrante.TipoAssociacao;
                                usuarioEvento.CategoriaAssociado = prazoPalestrante.Categoria;
                                // With no addresses, an empty address is used. Otherwise the
                                // user's billing address is converted.
                                usuarioEvento.EnderecoEvento = usuario.Enderecos.Count == 0 ? new EnderecoEvento() : ServiceUtils.ConvertChilds<EnderecoEvento>(usuario.Enderecos.FirstOrDefault(x => x.DeCobranca));
                                // The first email address is used, or the literal "Sem e-mail"
                                // when the user has none.
                                usuarioEvento.Email = usuario.Emails.Count == 0 ? "Sem e-mail" : usuario.Emails.First().Descricao;

                                inscricao = new Inscricao()
                                {
                                    Evento = evento,
                                    EventoId = evento.Id,
                                    CategoriaAssociado = prazoPalestrante.Categoria,
                                    TipoAssociacao = prazoPalestrante.TipoAssociacao,
                                    UsuarioEvento = usuarioEvento,
                                    ValorBruto = prazoPalestrante.Valor,
                                    ValorLiquido = 0,
                                    Atendente = atendente,
                                    DataCadastro = DateTime.Now,
                                };

                                eventoDomain.SaveInscricao(inscricao, true, unit);
                            }
                            else
                            {
                                // Already a speaker: only the attendant and the badge flag are
                                // updated before payment processing.
                                if (!string.IsNullOrWhiteSpace(inscricao.TokenCobranca))
                                {
                                    cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
                                    cobranca.Atendente = atendente;
                                }

                                inscricao.Atendente = atendente;
                                inscricao.ReceberCrachaEmCasa = false;
                                repInscricao.UpdateNoSave(inscricao);
                            }

                            if (UError.HasErrors())
                            {
                                // Stops the whole loop at the first user with errors. Users
                                // processed before it were already saved.
                                break;
                            }

                            // Every imported user gets an Itau boleto registered under the import
                            // attendant. On success it is settled for its full value as of the
                            // registration date.
                            var gerenciador = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, (int)OpcaoPagamento.Boleto, atendente).ComBoleto<Itau>();

                            if (gerenciador.Processar())
                            {
                                gerenciador.DarBaixaAutomaticoValorTotal(inscricao.DataCadastro, "Participante");

                                if (gerenciador.ShouldSendEmail())
                                {
                                    if (new EmailUsuario(string.Join(";", usuario.Emails.Select(x => x.Descricao)?.ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                    {
                                        gerenciador.SentEmail();
                                    }
                                }
                            }

                            // The flag is false while the charge is processed and is set back to
                            // true before this user's changes are saved.
                            inscricao.ReceberCrachaEmCasa = true;

                            if (UError.HasErrors())
                            {
                                break;
                            }

                            // Saving per user keeps each successful user persisted even if a later
                            // user stops the loop.
                            repCobranca.SaveChanges();
                        }
                        catch (Exception exUsuario)
                        {
                            UError.AddMessage(exUsuario.Message);
                            break;
                        }
                    }

                    // Also persists any pending changes left by the user at which the loop
                    // stopped.
                    repCobranca.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Failures before the loop, such as the setting, the Guid parsing or a missing
                    // event, end up here as a single error message.
                    UError.AddMessage(ex.Message);
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Usuários Atualizados com Sucesso!");
                }

                return UMessage.SendErrors();
            });
        }

        public System.Collections.Generic.List<Guid> GetGuidsUsuariosAtualizacaoInscricoes(AtualizaInscricoesUsuariosModel model)
        {
            // Maps event-user Guids to the Guids of the users they belong to. Each input string is
            // parsed into a Guid, and each match returns the linked user's Guid.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit => 
            {
                var repUsuarioEvento = unit.GetRepUsuarioEvento();
                var repInscricao = unit.GetRepInscricao();
                var repEvento = unit.GetRepEvento();

                string idsEventosCongressosInclusos = UAppSettings.GetSetting("EventosCongressos");
                int[] ids = idsEventosCongressosInclusos.Split(',').Select(x => Convert.ToInt32(x)).ToArray();

                var evento = repEvento
                                .Include("CategoriaPrazoEvento")
                                .FirstOrDefault(x => x.DataInicial.Year == model.EventoAno && ids.Contains(x.Id));

                Guid[] usuariosGuids = Array.ConvertAll(model.UsuariosGuids, id => new Guid(id));

                var usuarios = repUsuarioEvento
                            .Include("Usuario")
                            .Where(x => usuariosGuids.Contains(x.Guid)).ToList();

                return usuarios.Select(x=> x.Usuario.Guid).ToList();
            });
        }

        #endregion

        #region Inscrições

        public string UpdateStatusPresenca(List<int> model)
        {
            // Passes the list of registration ids to the repository, which builds the response
            // string itself. An empty list is rejected before the repository is called.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();

                if (model.Count <= 0)
                {
                    return UMessage.SendMessage("Lista de inscrições vazia.", UMessageType.Error);
                }

                return repInscricao.AtualizaStatusPresenca(model);
            });
        }

        public InscricaoModel GetInscricaoById(int model)
        {
            // Converts the registration to its model and then adds three things: the status of the
            // main charge, each companion with a paid flag, and event-wide registration and
            // companion counts.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();
                var repAcompanhante = unit.GetRepAcompanhante();

                var inscricao = repInscricao.GetInscricaoByIdWithInclude(model);
                var result = ServiceUtils.ConvertChilds<InscricaoModel>(inscricao, unit, true);

                // Status 0 means either no charge token or no charge found for it. Otherwise the
                // charge status enum is returned as an integer.
                result.StatusCobranca = string.IsNullOrWhiteSpace(inscricao.TokenCobranca)
                    ? 0
                    : repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca) == null
                    ? 0
                    : (int)repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca).StatusCobranca;

                result.Acompanhantes = new List<AcompanhanteModel>();
                // Each companion is reported as paid only when its own charge is approved.
                inscricao.Acompanhantes.ToList().ForEach(x =>
                {
                    var cobranca = repCobranca.GetCobrancaById(x.CobrancaId);

                    result.Acompanhantes.Add(new AcompanhanteModel()
                    {
                        Id = x.Id,
                        Nome = x.Nome,
                        InscricaoId = x.InscricaoId,
                        Pago = cobranca.StatusCobranca == StatusCobranca.Aprovado,
                    });
                });

                // The counts cover the whole event, not just this registration.
                result.Evento.NumInscritos = repInscricao.GetListInscricaoByEventoId(inscricao.EventoId).Count();
                result.Evento.NumAcompanhantesCadastrados = repAcompanhante.Where(x => x.Inscricao.EventoId == inscricao.EventoId).Count();

                return result;
            });
        }

        public ValorCreditoInscricaoModel GetValorCreditoInscricao(ValorCreditoInscricaoModel model)
        {
            // Fills Valor and returns the same model. With a registration id, Valor is the credit
            // already used on that registration's charge. Without one, it is the user's available
            // credit of type CongressoAmigo.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();

                if (model.InscricaoId > 0)
                {
                    var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);
                    var repCobranca = unit.GetRepCobranca();
                    var repUsuarioCreditoUtilizado = unit.GetRepUsuarioCreditoUtilizado();

                    var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);
                    model.Valor = repUsuarioCreditoUtilizado.GetValorCreditoUtilizadoByCobrancaId(cobranca.Id);
                }
                else
                {
                    var repUsuarioCredito = unit.GetRepUsuarioCredito();
                    model.Valor = repUsuarioCredito.GetValorCreditoByUserIdAndTipoCredito(model.UserId, TipoCredito.CongressoAmigo);
                }

                return model;
            });
        }

        public InscricaoModel GetInscricaoByTokenCobranca(string token)
        {
            // Looks up the registration by charge token and converts it to the service model.
            return Execute(MethodBase.GetCurrentMethod().Name, token, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var result = ServiceUtils.ConvertChilds<InscricaoModel>(repInscricao.GetInscricaoByTokenCobranca(token));
                return result;
            });
        }

        public List<InscricaoModel> GetListInscricaoByEventoId(int model)
        {
            // Lists every registration of the event id given as the model, converted to service
            // models.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                var result = ServiceUtils.ConvertChilds<List<InscricaoModel>>(repInscricao.GetListInscricaoByEventoId(model).ToList());
                return result;
            });
        }

        public List<InscricaoModel> GetListInscricaoByCodigoCupom(string model)
        {
            // Lists the registrations linked to the given coupon code, converted to service
            // models.
            return Execute(MethodBase.GetCurrentMethod().Name, model, unit =>
            {
                var repInscricao = unit.GetRepInscricao();
                return ServiceUtils.ConvertChilds<List<InscricaoModel>>(repInscricao.GetListInscricaoByCodigoCupom(model));
            });
        }
        #endregion
    }
}
