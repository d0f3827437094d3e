/*
 * Implements external-facing service operations on the shared SgunServiceBusiness partial class.
 * These cover terms and policy HTML, lists of works and event participants, payment settlement for
 * boleto and card charges, event registration updates with gateway selection, paginated ACO test
 * answers behind a configured key, and batch imports of stock and blood-type records. Each public
 * method opens its own unit of work through CreateUnitOfWork and reaches repositories and domain
 * objects from it. Payment flows report problems through UError and turn them into results with
 * HasErrors, SendSuccess or SendErrors. UpdateInscricaoById is the only method that wraps its work
 * in a TransactionScope.
 */
using Business;
using Business.Domain;
using Business.Financeiro;
using Business.Financeiro.ServicosBoleto;
using Business.Financeiro.ServicosCartao;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Dapper;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Returns the first terms-of-use HtmlContent for the application, or null when the
        /// repository has none, since FirstOrDefault is used.
        /// </summary>
        public HtmlContent GetTermosUso(int applicationId)
        {
            var unit = CreateUnitOfWork();
            var repHtml = unit.GetRepHtmlContent();
            var usoModel = repHtml.GetTermoDeUsoByApplicationId(applicationId).FirstOrDefault();
            return usoModel;
        }

        /// <summary>
        /// Works like GetTermosUso but reads the privacy policy, returning null when no entry
        /// exists for the application.
        /// </summary>
        public HtmlContent GetPoliticaPrivacidade(int applicationId)
        {
            var unit = CreateUnitOfWork();
            var repHtml = unit.GetRepHtmlContent();
            var politicaModel = repHtml.GetPoliticaDePrivacidadeByApplicationId(applicationId).FirstOrDefault();
            return politicaModel;
        }

        /// <summary>
        /// Builds a data-table result of works, either across all events or for one event, using
        /// the filter and paging data in the model.
        /// </summary>
        public ListModel<TrabalhoModel> GetTrabalhos(ListModelWithFilter<int> model)
        {
            var unit = CreateUnitOfWork();
            var repTrabalho = unit.GetRepTrabalho();
            // A filter of 0 selects every work; any other value is an event id. For example,
            // Filtro 7 becomes ByEventoId(7).
            var trabalhosQueryable = model.Filtro == 0 ? repTrabalho.GetAll() : repTrabalho.ByEventoId(model.Filtro);
            var repUsuario = unit.GetRepUsuario();
            // Projects to an anonymous shape, so the event description reaches UDataTable as the
            // flat field EventoNome instead of as a navigation property.
            var trabalhos = trabalhosQueryable.Select(x => new
            {
                x.Id,
                x.Sigla,
                x.Tema,
                x.EventoId,
                x.Autores,
                EventoNome = x.Evento.Descricao
            });
            // UDataTable is built from the projection with 25 and then turned into a
            // ListModel<TrabalhoModel> from the request model and the same unit of work.
            var resultado = new UDataTable<object, TrabalhoModel>(trabalhos, 25).GetResultModel(model, unit, false);
            return resultado;
        }

        public STatusVersao GetStatusVersao(int applicationId)
        {

            return new STatusVersao()
            {
                Id = 1,
                Atual = true,
                ApplicationId = 1,
                Version = "1.0.0.0",
                StatusAPP = SgunModels.Enums.StatusApplication.Normal
            };
        }

        /// <summary>
        /// Passes the caller's unit of work and token to CaltevoServiceBusiness, constructed with
        /// this instance's _test value, and returns the user id it produces.
        /// ProcessarRecebimentoBoleto reads 0 as "no user to reward".
        /// </summary>
        public int GenerateAnuidadeBrindeToInscricaoByToken(UnitOfWork unit, string tokenCobranca, int anuidadeId = 0)
        {
            var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
            var cobrancaDomain = unit.GetCobrancaDomain();
            return new CaltevoServiceBusiness(_test).GenerateAnuidadeBrindeToInscricaoByToken(unit, tokenCobranca);
        }

        /// <summary>
        /// Settles a charge. It looks first for an active boleto and otherwise falls back to an
        /// active card payment. For charges with AplicacaoId 5 it then also settles a gifted
        /// annuity. Success means UError has no errors when the method ends.
        /// </summary>
        public bool ProcessarRecebimentoBoleto(ProcessarRecebimentoBoletoModel model)
        {
            var unit = CreateUnitOfWork();

            var repAnuidadeGerada = unit.GetRepAnuidadeGerada();


            // Converts the incoming TipoBaixa value into the business enum with ConvertChilds.
            // That enum picks between manual and automatic settlement below.
            var tipoBaixa = Business.Utils.ServiceUtils.ConvertChilds<TipoBaixa>(model.TipoBaixa);
            // A nonzero CobrancaSgunId takes priority. For example, CobrancaSgunId 0 with
            // CobrancaId 42 gives cobId 42, while CobrancaSgunId 9 gives 9 whatever CobrancaId
            // holds.
            var cobId = model.CobrancaSgunId == 0 ? model.CobrancaId : model.CobrancaSgunId;
            // The payment option stays null unless the model supplies one; it is then cast to the
            // entity enum for manual settlement.
            var opPag = (Data.Entities.Financeiro.OpcaoPagamento?)null;
            if (model.OpcaoPagamento.HasValue)
            {
                opPag = (Data.Entities.Financeiro.OpcaoPagamento)model.OpcaoPagamento;
            }
            // Only an active boleto for the charge counts, and Recebivel is eager-loaded with it.
            // When none is found, the charge is handled as a card payment in the else branch.
            var boleto = unit.GetRepBoleto().Include("Recebivel").FirstOrDefault(x => x.Cobranca.Id == cobId && x.Ativo);
            if (boleto != null)
            {
                // The beneficiary's IsPagSeguro flag chooses the gateway. The PagSeguro path also
                // gets the sandbox flag and the hash from the request; otherwise Itau is used.
                var pagamento = boleto.BeneficiarioBoleto.IsPagSeguro ? new GerenciadorFinanceiro(unit).ComBoleto<Pagseguro>(boleto, boleto.BeneficiarioBoleto.IsSandbox, model.HashPagSeguro) : new GerenciadorFinanceiro(unit).ComBoleto<Itau>(boleto);

                // Settlement happens only when Processar returns true. Manual settlement passes
                // the payment option, while automatic settlement has no parameter for it.
                if (pagamento.Processar())
                {
                    if (tipoBaixa == TipoBaixa.Manual)
                    {
                        pagamento.DarBaixaManual(model.ValorDesconto, model.ValorRecebido, model.DataRecebimento, model.Observacao, opPag);
                    }
                    else
                    {
                        pagamento.DarBaixaAutomatico(model.ValorDesconto, model.ValorRecebido, model.DataRecebimento, model.Observacao);
                    }
                }
            }
            else
            {
                // Uses First, so when there is neither an active boleto nor an active card for
                // cobId, an InvalidOperationException is thrown.
                var cartao = unit.GetRepCartao().Include("Recebivel").First(x => x.Cobranca.Id == cobId && x.Ativo);
                var pagamento = cartao.BeneficiarioCartao.IsPagSeguro ? new GerenciadorFinanceiro(unit).ComCartao<Business.Financeiro.ServicosCartao.PagSeguro>(cartao, cartao.BeneficiarioCartao.IsSandbox) : new GerenciadorFinanceiro(unit).ComCartao<Cielo>(cartao);
                // The card path calls manual settlement directly, without Processar and without
                // checking tipoBaixa.
                pagamento.DarBaixaManual(model.ValorDesconto, model.ValorRecebido, model.DataRecebimento, model.Observacao, opPag);

            }
            // The charge is reloaded by id to read AplicacaoId and TokenCobranca, which decide
            // whether a gifted annuity is due.
            var cobranca = unit.GetRepCobranca().GetCobrancaById(cobId);
            if (cobranca.AplicacaoId == 5)
            {
                // The returned user id is used to find that user's generated annuities. A result
                // of 0 skips the extra settlement.
                var userId = GenerateAnuidadeBrindeToInscricaoByToken(unit, cobranca.TokenCobranca);
                if (userId != 0)
                {
                    // Picks the user's generated annuity with the highest AnoAnuidade. Its charge
                    // is the one settled as the gift.
                    var anuidadeBrinde = repAnuidadeGerada.GetListAnuidadeGeradaByUsuarioId(userId).OrderByDescending(x => x.Anuidade.AnoAnuidade).FirstOrDefault();

                    // Settles the active boleto of the gifted annuity's charge through Itau, at
                    // full value, with the current time and a fixed observation text.
                    new GerenciadorFinanceiro(unit).ComBoleto<Itau>(unit.GetRepBoleto().First(x => x.Cobranca.Id == anuidadeBrinde.CobrancaId && x.Ativo))
                                                .DarBaixaAutomaticoValorTotal(DateTime.Now, "Anuidade brinde por inscrição");
                }
            }

            // The return value depends only on the accumulated UError state, not on the values
            // returned by Processar or the settlement calls.
            return !Business.Utils.UError.HasErrors();
        }
        /// <summary>
        /// Lists users who have a paid registration for an event and also a paid annuity for the
        /// current calendar year. The int argument is tried first as an event id and then as a
        /// year.
        /// </summary>
        public List<UsuarioModel> GetParticipantesEvento(int model)
        {
            var unit = CreateUnitOfWork();
            var repInscricao = unit.GetRepInscricao();
            var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
            var repEvento = unit.GetRepEvento();
            var repCobranca = unit.GetRepCobranca();
            var repUsuario = unit.GetRepUsuario();
            var cobrancaDomain = unit.GetCobrancaDomain();


            var evento = repEvento.GetEventoById(model);
            if (evento == null)
            {
                // Fallback when no event has that id. The comma-separated EventosCongressos
                // setting lists candidate ids, and the first of those events that starts in the
                // given year is taken. For example, 2023 with no event id 2023 picks a listed
                // event whose DataInicial falls in 2023. A non-numeric entry makes Convert.ToInt32
                // throw, and finding no match makes First throw.
                var Ids = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();
                evento = repEvento.First(x => Ids.Contains(x.Id) && x.DataInicial.Year == model);
            }
            var currentYear = DateTime.Today.Year;
            // Query of logins whose annuity for DateTime.Today.Year has a paid charge. It is used
            // as a membership filter in the final Where.
            var usuariosAnuidades = repAnuidadeGerada.Where(a => a.Cobranca.StatusCobranca == StatusCobranca.Paga && a.Anuidade.AnoAnuidade == currentYear).Select(x => x.Usuario.Login);
            // Joins registrations that have a non-empty token to paid charges whose description
            // equals the event description. Tokens are compared after ToLower on both sides, so
            // case does not matter. Each match becomes a UsuarioModel, and ToList runs the query.
            var usuarios =
                repInscricao.Include("UsuarioEvento").Where(x => x.EventoId == evento.Id && x.TokenCobranca != "" && x.TokenCobranca != null).Join(
                    repCobranca.Where(y => (y.StatusCobranca == StatusCobranca.Paga) && y.DescricaoCobranca == evento.Descricao),
                    inscricao => inscricao.TokenCobranca.ToLower(),
                    cobranca => cobranca.TokenCobranca.ToLower(),
                    (i, c) => i).Select(x => new UsuarioModel
                    {
                        Login = x.UsuarioEvento.LoginUsuario,
                        NomeCracha = x.UsuarioEvento.NomeCracha,
                        Nome = x.UsuarioEvento.Nome,
                        InscricaoId = x.Id
                    }).Where(a => usuariosAnuidades.Any(a2 => a2 == a.Login)).ToList();
            return usuarios;
        }

        /// <summary>
        /// Looks for the user's annuity for next year (DateTime.Now.Year + 1) whose charge status
        /// equals StatusAnuidadeId, within the AnoInicial and AnoFinal range given to
        /// ByLoginUsuario.
        /// </summary>
        public GetMemberShipRecentModel VerificarActiveRecentAnuidade(GetMemberShipRecentModel model)
        {
            var unit = CreateUnitOfWork();
            var repAnuidadeGerada = unit.GetRepAnuidadeGerada();
            var repUsuario = unit.GetRepUsuario();
            // When the login looks like an e-mail or CPF, it is replaced by the user's real Login,
            // matching either one of their e-mails or the login itself. First throws when no user
            // matches.
            if (Business.Utils.ValidateUtils.ValidEmail(model.Login) || Business.Utils.ValidateUtils.ValidCPF(model.Login))
            {
                model.Login = repUsuario.First(x => x.Emails.Any(e => e.Descricao == model.Login) || x.Login == model.Login).Login;
            }
            // For example, in 2024 only an annuity for 2025 can match. When nothing matches, an
            // empty GetMemberShipRecentModel is returned instead of null.
            var dto = repAnuidadeGerada.ByLoginUsuario(model.Login, model.AnoInicial, model.AnoFinal)
            .Where(x => (int)x.Cobranca.StatusCobranca == model.StatusAnuidadeId && x.Anuidade.AnoAnuidade == DateTime.Now.Year+1).Select(x => new GetMemberShipRecentModel
            {
                StatusAnuidadeId = (int)x.Cobranca.StatusCobranca,                
                Login = x.Usuario.Login,
                AnoInicial = x.Anuidade.AnoAnuidade            
            })
            .FirstOrDefault() ?? new GetMemberShipRecentModel();
            return dto;
        }

        

        #region Evento

        /// <summary>
        /// Returns the open-registration event with the latest start date, converted to
        /// EventoModel. When several events share that date, the first one returned wins.
        /// </summary>
        public EventoModel GetLastEventoInscricoesAbertas()
        {
            var unit = CreateUnitOfWork();
            var repEvento = unit.GetRepEvento();
            var eventos = repEvento.GetEventosComInscricoesAbertas();
            // Casting to DateTime? makes Max return null for an empty sequence instead of
            // throwing. No event then matches, and ConvertChilds receives null.
            var lastEvento = eventos.Max(x => (DateTime?)x.DataInicial);

            return ServiceUtils.ConvertChilds<EventoModel>(eventos.FirstOrDefault(x => x.DataInicial == lastEvento), unit, true);
        }
        /*
        public EventoModel GetEventoById(int eventoId)
        {
            var unit = CreateUnitOfWork();
            var repEvento = unit.GetRepEvento();
            var evento = repEvento.GetEventoById(eventoId);
            var noEvento = new EventoModel();
            ObjectCopyHelper.GetCopy(noEvento, evento);
            foreach (var x in evento.BeneficiariosBoletoEvento)
            {
                noEvento.BeneficiariosBoletoEvento.Add(new BeneficiariosBoletoEventoModel()
                {
                    BeneficiarioBoletoId = x.BeneficiarioBoletoId,
                    DataCadastro = DateTime.Now,
                    Desconto = x.Desconto,
                    StatusAtivo = x.StatusAtivo,
                    EventoId = noEvento.Id
                });
            }

            foreach (var x in evento.BeneficiariosCartaoEvento)
            {
                noEvento.BeneficiariosCartaoEvento.Add(new BeneficiariosCartaoEventoModel()
                {
                    BeneficiarioCartaoId = x.BeneficiarioCartaoId,
                    DataCadastro = DateTime.Now,
                    Parcelas = x.Parcelas,
                    StatusAtivo = x.StatusAtivo,
                    EventoId = noEvento.Id
                });

            }
            foreach (var x in evento.EnderecosMultiplos)
            {
                noEvento.EnderecosMultiplos.Add(new LocalEventoMultiploModel()
                {
                    Nome = x.Nome,
                    TelefoneContato = x.TelefoneContato,
                    NumeroVagas = x.NumeroVagas,
                    EnderecoEvento = new EnderecoEventoModel()
                    {
                        Bairro = x.EnderecoEvento.Bairro,
                        Cep = x.EnderecoEvento.Cep,
                        Cidade = x.EnderecoEvento.Cidade,
                        Estado = x.EnderecoEvento.Estado,
                        Logradouro = x.EnderecoEvento.Logradouro,
                        Numero = x.EnderecoEvento.Numero,
                        Complemento = x.EnderecoEvento.Complemento,
                        Pais = x.EnderecoEvento.Pais
                    }
                });
            }
            foreach (var x in evento.Materiais)
            {
                noEvento.Materiais.Add(new MaterialEventoModel()
                {
                    Name = x.Name,
                    UrlFile = x.UrlFile,
                    Group = x.Group,
                });
            }
            foreach (var x in evento.CategoriaPrazoEvento)
            {

                noEvento.CategoriaPrazoEvento.Add(new EventoCategoriaPrazoModel()
                {
                    Categoria = x.Categoria,
                    GanhaAnuidade = x.GanhaAnuidade,
                    Prazo = x.Prazo,
                    TipoAssociacao = x.TipoAssociacao,
                    Valor = x.Valor
                });
            }

            return noEvento;
        }
        */

        public string UpdateInscricaoById(UpdateInscricaoModel model)
        {
            // Updates a registration's special-needs data and coupon, then charges it by
            // zero-value settlement, boleto or card. The result is a success or error message
            // string. Work inside the TransactionScope is committed only when trans.Complete() is
            // called before the scope is disposed.
            var unit = this.CreateUnitOfWork();
            using (var trans = new TransactionScope())
            {
                var cobrancaDomain = unit.GetCobrancaDomain();
				var eventoDomain = unit.GetEventoDomain();
                var repUsuario = unit.GetRepUsuario();
                var repInscricao = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();
                var repBeneficiariosBoletoEvento = unit.GetRepBeneficiariosBoletoEvento();
                var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);
                // A missing registration only records an error. Control then reaches the
                // SendErrors return at the end without completing the transaction.
                if (inscricao == null)
                {
                    UError.AddMessage("Inscrição inválido.");
                }
                else
                {
                    inscricao.NecessidadeEspecial = model.NecessidadeEspecial;
                    var usuario = repUsuario.GetUsuarioByLogin(inscricao.UsuarioEvento.LoginUsuario);

                    // A coupon is applied only when the request carries one and the registration
                    // has none yet, so a second coupon cannot replace the first. The registration
                    // is passed by ref, so the call may replace the reference.
                    if (!string.IsNullOrWhiteSpace(model.Cupom) && string.IsNullOrEmpty(inscricao.CodigoIdentificadorCupom))
                    {
						eventoDomain.AddCupomNaInscricao(ref inscricao, model.Cupom, usuario.Login);
                    }

                    // Exactly one beneficiary id must be positive. Boleto 3 with card 0 passes; 3
                    // and 4, or 0 and 0, record an error. The check runs even when the net value
                    // is zero.
                    if ((model.BeneficiarioBoletoEventoId > 0 && model.BeneficiarioCartaoEventoId > 0) ||
                        (model.BeneficiarioBoletoEventoId == 0 && model.BeneficiarioCartaoEventoId == 0))
                    {
                        UError.AddMessage("Beneficiario Boleto ou Beneficiario Cartão inválidos.");
                    }

                    if (!UError.HasErrors())
                    {
                        var retorno = new RetornoPagamento();
                        // The GerenciadorFinanceiro is bound to this registration and user, with 5
                        // and null. All payment objects below come from it.
                        var gerencial =
                            new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 5, null);

                        // A zero net value needs no real payment. It goes through an Itau boleto
                        // that is processed and then settled automatically at full value with an
                        // empty observation.
                        if (inscricao.ValorLiquido == decimal.Zero)
                        {
                            var pagamento = gerencial.ComBoleto<Itau>();
                            if (gerencial.ComBoleto<Itau>().Processar())
                            {
                                pagamento.DarBaixaAutomaticoValorTotal(DateTime.Now, "");
                                // The notification goes out only when the payment says it should
                                // and the user has at least one e-mail. All addresses are joined
                                // with ';'. SentEmail is recorded only when sending reports
                                // success.
                                if (pagamento.ShouldSendEmail() && usuario.Emails.Count()>0)
                                {
                                    if (new EmailUsuario(String.Join(";", usuario.Emails.Select(x => x.Descricao).ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                    {
                                        pagamento.SentEmail();
                                    }
                                }

                            }
                        }
                        else if (model.BeneficiarioBoletoEventoId > 0)
                        {
                            Business.Financeiro.PagamentoBoleto pagamentoPagSeguro = null;
                            // Gateway choice depends on the event's first active boleto
                            // beneficiary. PagSeguro returns a URL for the client, while Itau
                            // returns the whole RetornoPagamento.
                            if (inscricao.Evento.BeneficiariosBoletoEvento.FirstOrDefault(x => x.StatusAtivo).
                                    BeneficiarioBoleto.IsPagSeguro)
                            {
                                pagamentoPagSeguro = gerencial.ComBoleto<Pagseguro>(model.HashPagSeguro);

                                if (pagamentoPagSeguro.Processar())
                                    retorno.Url = pagamentoPagSeguro.RetornoPagamentoPagSeguro.Url;
                            }
                            else
                            {
                                pagamentoPagSeguro = gerencial.ComBoleto<Itau>();
                                if (pagamentoPagSeguro.Processar()) 
                                    retorno = pagamentoPagSeguro.RetornoPagamento;
                            }



                            // After a boleto attempt, the e-mail rule is the same as above, driven
                            // by ShouldSendEmail on whichever payment object was created.
                            if (pagamentoPagSeguro.ShouldSendEmail())
                            {

                                if (new EmailUsuario(String.Join(";", usuario.Emails.Select(x => x.Descricao).ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                {
                                    pagamentoPagSeguro.SentEmail();
                                }
                            }
                        }
                        else
                        {
                            // The event's first active card beneficiary decides between PagSeguro
                            // and Cielo. Both receive the card data converted to the CedenteCartao
                            // entity and its security code separately.
                            var beneficiarioCartao =
                            inscricao.Evento.BeneficiariosCartaoEvento.FirstOrDefault(x => x.StatusAtivo).BeneficiarioCartao;
                            Business.Financeiro.PagamentoCartao pagamentoCartao = null;
                            if (beneficiarioCartao.IsPagSeguro)
                            {
                                pagamentoCartao = gerencial.ComCartao<PagSeguro>(true, model.HashPagSeguro, ServiceUtils.ConvertChilds<Data.Entities.Financeiro.CedenteCartao>(model.CedenteCartao), model.CedenteCartao.CodigoSeguranca);
                            }
                            else
                            {
                                pagamentoCartao = gerencial.ComCartao<Cielo>(ServiceUtils.ConvertChilds<Data.Entities.Financeiro.CedenteCartao>(model.CedenteCartao), model.CedenteCartao.CodigoSeguranca);
                            }
                            // The return value of Processar is not inspected here. A failed charge
                            // is noticed only through UError.
                            pagamentoCartao.Processar();

                            if (pagamentoCartao.ShouldSendEmail())
                            {
                                if (new EmailUsuario(String.Join(";", usuario.Emails.Select(x => x.Descricao).ToArray()), usuario.Nome).EnviarNotificaçãoInscricaoPaga(inscricao, usuario))
                                {
                                    pagamentoCartao.SentEmail();
                                }
                            }

                            // When the card attempt leaves errors, the scope is still completed
                            // here, so changes made so far are committed before the method falls
                            // through to SendErrors.
                            if (UError.HasErrors())
                            {
                                trans.Complete();
                            }
                        }
                        // On success the transaction is committed and retorno is returned. In the
                        // zero-value and card branches retorno stays the empty RetornoPagamento
                        // created above.
                        if (!UError.HasErrors())
                        {
                            trans.Complete();
                            return UMessage.SendSuccess(retorno);
                        }
                    }
                }
                return UMessage.SendErrors();
            }
        }
        /// <summary>
        /// Fills a registration model in place from a user and an event. Category and type are
        /// fixed strings, and the registration number is random.
        /// </summary>
        public void LoadInscricaoModel(ref InscricaoModel model, Data.Entities.Usuario usuario, Evento evento)
        {
            model.Nome = usuario.Nome;
            model.NomeCracha = usuario.NomeCracha;
            model.Categoria = "Sócio doutor";
            model.Tipo = "PRESENCIAL";
            // Only a "Residencial" address is used. Without one, all five address fields become
            // null.
            var enderecoResidencial = usuario.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial");
            model.Endereco = enderecoResidencial?.Logradouro;
            model.Bairro = enderecoResidencial?.Bairro;
            model.Cidade = enderecoResidencial?.Cidade;
            model.Cep = enderecoResidencial?.Cep;
            model.Estado = enderecoResidencial?.Estado;
            // Empty string when the user has no phones at all. Otherwise the first Celular phone
            // supplies DDI and number joined by a space. A user with only non-mobile phones gets "
            // ", because both null parts concatenate as empty.
            model.Telefone = !usuario.Telefones.Any() ? "" : usuario.Telefones.FirstOrDefault(x => x.Tipo == (int)EnumTipoTelefone.Celular)?.TelefoneDDI + " " + usuario.Telefones.FirstOrDefault(x => x.Tipo == (int)EnumTipoTelefone.Celular)?.Numero;
            // Uses the first e-mail in collection order, or an empty string when there is none.
            model.Email = !usuario.Emails.Any() ? "" : usuario.Emails.First().Descricao;
            model.Id = evento.Id;
            // Formatted as day/month/year, for example 05/03/2024.
            model.Data = evento.DataInicial.ToString("dd/MM/yyyy");
            // EnderecoEvento is dereferenced directly, so the event must have an address loaded.
            model.EnderecoEvento = evento.EnderecoEvento.Logradouro;
            model.BairroEvento = evento.EnderecoEvento.Bairro;
            model.CidadeEvento = evento.EnderecoEvento.Cidade;
            model.EstadoEvento = evento.EnderecoEvento.Estado;
            model.TelefoneEvento = evento.EnderecoEvento.Telefone;
            model.DescricaoEvento = evento.Descricao;
            model.Descricao = evento.Descricao;
            // Filled from a new Random each call, with a non-negative int as text. It is not
            // derived from the stored registration.
            model.Inscricao = new Random().Next().ToString();
        }

        /*
        private decimal CalcularValorInscricao(Evento evento, Data.Entities.Usuario usuario)
        {
            var dt = DateTime.Now;
            var escolha = "associado";
            var def = evento.CategoriaPrazoEvento.Max(x => x.Valor);
            if (usuario.StatusAssociados.Any(x => x.StatusAssociacaoId == (int)TipoAssociacao.Coparticipante))
            {

                escolha = "coparticipante";
            }
            else if (usuario.StatusAssociados.Any(x => x.StatusAssociacaoId == (int)TipoAssociacao.Grupo))
            {
                escolha = "grupo";
            }
            var valor = evento.CategoriaPrazoEvento.FirstOrDefault(x => x.Categoria == escolha && x.Prazo >= dt);
            return (valor != null ? valor.Valor : def);
        }
        */
        #endregion

        #region Paginacao

        private static void Paginator(int linhas, ref int skip, ref int take, bool checkMinMax = true)
        {
            // Converts a 1-based page number into an offset using take as passed in. For example,
            // linhas 3 with take 100 gives skip 200. Zero or negative linhas gives 0.
            skip = linhas > 0 ? (linhas * take) - take : 0;

            // Clamping to the range 10..100 happens after skip is computed. With take 5 and linhas
            // 2, skip becomes 5 while take becomes 10.
            if (checkMinMax)
            {
                take = take > 100 ? 100 : take;
                take = take < 10 ? 10 : take;
            }
        }
        #endregion

        /// <summary>
        /// Returns the answers of one ACO test, but only when the caller's key equals the
        /// SIGUH_WSaude_ACO_KEY setting. A null key throws, because Equals is called on it.
        /// </summary>
        public WSaudeResponse WSGestaoRespondeAco(string chave, int idtest, int linhas)
        {
            var unit = CreateUnitOfWork();

            var repAco = unit.GetRepAco();

            var repAcoResultados = unit.GetRepAcoResultado();

            var resultado = new WSaudeResponse();

            // On a key mismatch the response carries "Chave inválida", a blank Paginacao, a count
            // of 0 and the key echoed back as Token.
            if (!chave.Equals(UAppSettings.GetSetting("SIGUH_WSaude_ACO_KEY")))
            {
                resultado.DataHora = DateTime.Now;
                resultado.MsgErro = "Chave inválida";
                resultado.Paginacao = new Paginacao();
                resultado.QtdTotal = 0;
                resultado.Token = chave;

                return resultado;
            }

            var take = 100;
            var skip = 0;

            // skip and take are filled into each Paginacao below. They are not applied to the test
            // or answer queries.
            Paginator(linhas, ref skip, ref take);

            var testesAco = repAco.GetTestesById(idtest);

            // Answers are fetched for the single requested test id, wrapped in an array for the
            // repository call.
            var quesitoResultado = repAcoResultados.GetQuesitosByAcoId(new [] { idtest });

            resultado.DataHora = DateTime.Now;
            resultado.MsgErro = null;
            resultado.Paginacao = new Paginacao();
            resultado.QtdTotal = 0;
            resultado.Token = chave;

            // An unknown test id returns the default response: no error message and a count of 0.
            if (testesAco.FirstOrDefault() == null)
            {
                return resultado;
            }

            // An invalid CPF on the test returns one model carrying its test data and the message
            // "CPF Invalido ", and no answers.
            if (!Business.Utils.ValidateUtils.ValidCPF(testesAco.FirstOrDefault().CPF))
            {
                #region CPFInvalido
                var testsModelInvalido = new TestesAcoModel
                {
                    Id = testesAco.FirstOrDefault().Id,
                    Value = testesAco.FirstOrDefault().Value,
                    CPF = testesAco.FirstOrDefault().CPF,
                    Nome = testesAco.FirstOrDefault().Nome,
                    DataHoraInicioTeste = testesAco.FirstOrDefault().DataHoraInicioTeste,
                    DataHoraTerminoTeste = testesAco.FirstOrDefault().DataHoraTerminoTeste,
                    MensagemErro = "CPF Invalido ",
                    LocalTeste = testesAco.FirstOrDefault().LocalTeste,
                    Score = testesAco.FirstOrDefault().Score,
                    Tempo = testesAco.FirstOrDefault().Tempo,
                };

                resultado.RegisterArrayResults = testsModelInvalido;
                return resultado;
                #endregion
            }

            // Each answer produces one model combining the test's fields with the answer's fields.
            // QtdTotal counts the answers processed.
            foreach (var acoResultado in quesitoResultado)
            {
                // The coded answer is turned into readable text by DescricaoResposta before it is
                // stored in the model.
                var respostaResultado = DescricaoResposta(acoResultado.Resposta);

                var testsModel = new TestesAcoModel
                {
                    Id = testesAco.FirstOrDefault().Id,
                    Value = testesAco.FirstOrDefault().Value,
                    CPF = testesAco.FirstOrDefault().CPF,
                    Nome = testesAco.FirstOrDefault().Nome,
                    DataHoraInicioTeste = testesAco.FirstOrDefault().DataHoraInicioTeste,
                    DataHoraTerminoTeste = testesAco.FirstOrDefault().DataHoraTerminoTeste,
                    LocalTeste = testesAco.FirstOrDefault().LocalTeste,
                    Score = testesAco.FirstOrDefault().Score,
                    Tempo = testesAco.FirstOrDefault().Tempo,
                    Resposta = respostaResultado,
                    NoAnswer = acoResultado.NoAnswer,
                    CodQuestao = acoResultado.CodQuestao,
                    CodTeste = acoResultado.CodTeste,
                    Identificador = acoResultado.Identificador,
                    Quesito = acoResultado.Quesito,
                    SessionDateCreated = acoResultado.SessionDateCreated

                };

                resultado.QtdTotal++;

                // A new Paginacao with the same skip and take is assigned on every iteration.
                Paginacao paginacao = new Paginacao();
                paginacao.ContagemInicio = Convert.ToInt32(skip);
                paginacao.ContagemQtdRegistros = Convert.ToInt32(take);

                resultado.Paginacao = paginacao;

                resultado.RegisterArrayResults = testsModel;
            }

            return resultado;
        }

        /// <summary>
        /// Returns the ids and creation dates of up to 1000 partial ACO test records. It uses the
        /// same key check as WSGestaoRespondeAco.
        /// </summary>
        public WSaudeResponse WSGestaoRespondeAcoGetIdsRealizados(string chave, int linhas)
        {
            var unit = CreateUnitOfWork();

            var repAco = unit.GetRepAco();

            var repAcoResultado = unit.GetRepAcoResultado();

            var resultado = new WSaudeResponse();

            if (!chave.Equals(UAppSettings.GetSetting("SIGUH_WSaude_ACO_KEY")))
            {
                resultado.DataHora = DateTime.Now;
                resultado.MsgErro = "Chave inválida";
                resultado.Paginacao = new Paginacao();
                resultado.QtdTotal = 0;
                resultado.Token = chave;

                return resultado;
            }

            var take = 100;
            var skip = 0;

            Paginator(linhas, ref skip, ref take);

            var testsPartialAcoTotal = repAco.GetTestesAcoPartialData();

            var cnt = 0;

            // The 1000 cap applies whatever page number was requested. QtdTotal reports how many
            // records were actually taken, up to that cap.
            var testsPartialAco = testsPartialAcoTotal.Take(1000);

            resultado.DataHora = DateTime.Now;
            resultado.MsgErro = null;
            resultado.Paginacao = new Paginacao();
            resultado.QtdTotal = testsPartialAco.Count();
            resultado.Token = chave;

            foreach (var partialData in testsPartialAco)
            {
                var validacaoCPF = Business.Utils.ValidateUtils.ValidCPF(partialData.CPF) == true ? true : false;                

                // The date text is the second pattern from GetDateTimeFormats('d'), the short-date
                // representations for the current culture. A culture with a single short-date
                // pattern would make index 1 throw.
                var testesAcoModel = new TestesAcoModel() {
                    Id = partialData.Id,
                    SessionDateCreated = partialData.SessionDateCreated
                    .GetDateTimeFormats('d')[1]
                    .ToString()
                };

                resultado.RegisterArrayResults = testesAcoModel;

                cnt++;
            }
            return resultado;

        }

        /// <summary>
        /// Follows the same steps as WSGestaoRespondeAco: key check, test lookup, CPF check and one
        /// model per answer. A change to one method's output needs the same change in the other.
        /// </summary>
        public WSaudeResponse WSGestaoRespondeAcoSync(string chave, int idtest, int linhas)
        {
            var unit = CreateUnitOfWork();

            var repAco = unit.GetRepAco();

            var repAcoResultados = unit.GetRepAcoResultado();

            var resultado = new WSaudeResponse();

            if (!chave.Equals(UAppSettings.GetSetting("SIGUH_WSaude_ACO_KEY")))
            {
                resultado.DataHora = DateTime.Now;
                resultado.MsgErro = "Chave inválida";
                resultado.Paginacao = new Paginacao();
                resultado.QtdTotal = 0;
                resultado.Token = chave;

                return resultado;
            }

            var take = 100;
            var skip = 0;

            Paginator(linhas, ref skip, ref take);

            var testesAco = repAco.GetTestesById(idtest);

            var quesitoResultado = repAcoResultados.GetQuesitosByAcoId(new[] {  idtest  });

            resultado.DataHora = DateTime.Now;
            resultado.MsgErro = null;
            resultado.Paginacao = new Paginacao();
            resultado.QtdTotal = 0;
            resultado.Token = chave;

            if (testesAco.FirstOrDefault() == null)
            {
                return resultado;
            }

            if (!Business.Utils.ValidateUtils.ValidCPF(testesAco.FirstOrDefault().CPF))
            {
                #region CPFInvalido
                var testsModelInvalido = new TestesAcoModel
                {
                    Id = testesAco.FirstOrDefault().Id,
                    Value = testesAco.FirstOrDefault().Value,
                    CPF = testesAco.FirstOrDefault().CPF,
                    Nome = testesAco.FirstOrDefault().Nome,
                    DataHoraInicioTeste = testesAco.FirstOrDefault().DataHoraInicioTeste,
                    DataHoraTerminoTeste = testesAco.FirstOrDefault().DataHoraTerminoTeste,
                    MensagemErro = "CPF Invalido ",
                    LocalTeste = testesAco.FirstOrDefault().LocalTeste,
                    Score = testesAco.FirstOrDefault().Score,
                    Tempo = testesAco.FirstOrDefault().Tempo,
                };

                resultado.RegisterArrayResults = testsModelInvalido;
                return resultado;
                #endregion
            }

            foreach (var acoResultado in quesitoResultado)
            {
                var respostaResultado = DescricaoResposta(acoResultado.Resposta);

                var testsModel = new TestesAcoModel
                {
                    Id = testesAco.FirstOrDefault().Id,
                    Value = testesAco.FirstOrDefault().Value,
                    CPF = testesAco.FirstOrDefault().CPF,
                    Nome = testesAco.FirstOrDefault().Nome,
                    DataHoraInicioTeste = testesAco.FirstOrDefault().DataHoraInicioTeste,
                    DataHoraTerminoTeste = testesAco.FirstOrDefault().DataHoraTerminoTeste,
                    LocalTeste = testesAco.FirstOrDefault().LocalTeste,
                    Score = testesAco.FirstOrDefault().Score,
                    Tempo = testesAco.FirstOrDefault().Tempo,
                    Resposta = respostaResultado,
                    NoAnswer = acoResultado.NoAnswer,
                    CodQuestao = acoResultado.CodQuestao,
                    CodTeste = acoResultado.CodTeste,
                    Identificador = acoResultado.Identificador,
                    Quesito = acoResultado.Quesito,
                    SessionDateCreated = acoResultado.SessionDateCreated

                };
                resultado.QtdTotal++;

                Paginacao paginacao = new Paginacao();
                paginacao.ContagemInicio = Convert.ToInt32(skip);
                paginacao.ContagemQtdRegistros = Convert.ToInt32(take);

                resultado.Paginacao = paginacao;

                resultado.RegisterArrayResults = testsModel;
            }

            return resultado;
        }

        /// <summary>
        /// Expands a coded answer in two passes: a leading digit becomes a difficulty label, then a
        /// trailing letter becomes a help suffix. For example, "2B" becomes "Muita dificuldadeB"
        /// and then "Muita dificuldade-Com ajuda técnica (especifica)". Null stays null.
        /// </summary>
        private static string DescricaoResposta(string resposta)
        {
            var respostaResultado = resposta;

            // Substring(0, 1) throws ArgumentOutOfRangeException for an empty string. A first
            // character other than 1-4 leaves the text as it was, so "5A" reaches the second
            // switch unchanged.
            switch(respostaResultado?.Substring(0, 1))
            {
                case "1":
                    respostaResultado = "Pouca dificuldade" + respostaResultado.Substring(1);
                    break;
                case "2":
                    respostaResultado = "Muita dificuldade" + respostaResultado.Substring(1);
                    break;
                case "3":
                    respostaResultado = "Impossibilitado" + respostaResultado.Substring(1);
                    break;
                case "4":
                    respostaResultado = "NÃO FAZ" + respostaResultado.Substring(1);
                    break;
                default:
                    respostaResultado = resposta;
                    break;
            }
            // The second switch reads the last character of the already expanded text. A single
            // "1" becomes "Pouca dificuldade", ends in 'e' and gets no suffix, while "A" alone
            // becomes "-Sem ajuda".
            switch (respostaResultado?[respostaResultado.Length-1].ToString())
            {
                case "A":
                    respostaResultado = String.Concat(respostaResultado.Substring(0, respostaResultado.Length - 1), "-Sem ajuda");
                    break;
                case "B":
                    respostaResultado = String.Concat(respostaResultado.Substring(0, respostaResultado.Length - 1), "-Com ajuda técnica (especifica)");
                    break;
                case "C":
                    respostaResultado = String.Concat(respostaResultado.Substring(0, respostaResultado.Length - 1), "-Com outro tipo de ajuda");
                    break;
                default:
                    break;
            }

            return respostaResultado;
        }

        #region EDIS

        /// <summary>
        /// Loads a child EDIS test by id directly through its repository.
        /// </summary>
        public TesteInfantilModel CarregarTesteInfantil(int id)
        {
            var unit = CreateUnitOfWork();

            var repTeste = unit.GetRepEDISTeste();

            return repTeste.CarregarTesteEInfantil(id);
        }

        #endregion

        #region ImportacaoEstoque
        /// <summary>
        /// Maps each imported stock row to a RegistroImportacaoEstoque tagged with siguhid and
        /// saves them all with one SaveChanges. It returns false when SaveChanges reports zero.
        /// </summary>
        public bool ImportarEstoqueLote(int siguhid, CnElo.ImportEstoque[] importEstoqueList)
        {
            var unit = CreateUnitOfWork();
            var repImportEstoque = unit.GetRepImportacaoEstoque();
            var repEstoqueProduto = unit.GetRepEstoqueProduto();
            foreach (var importEstoque in importEstoqueList)
            {
                // One lookup per row by product and distributor code. When no stock product
                // matches, EstoqueProdutoId is set to 0 instead of failing the batch.
                var estoqueProduto = repEstoqueProduto.GetbyCodigoProdutoAndCodigoDistribuidor(importEstoque.CD_PRODUTO, importEstoque.CD_DISTRIBUIDOR);
                RegistroImportacaoEstoque importEstoqueEntidade = new RegistroImportacaoEstoque
                {
                    CodigoOltp = siguhid,
                    BairroEntrega = importEstoque.ED_ENTR_BAIRRO,
                    CidadeEntrega = importEstoque.ED_ENTR_CIDADE,
                    CompletoEntrega = importEstoque.ED_ENTR_COMPLETO,
                    EstadoEntrega = importEstoque.ED_ENTR_ESTADO,
                    NomeLogradouroEntrega = importEstoque.ED_ENTR_NOME,
                    NumeroEntrega = importEstoque.ED_ENTR_NUM,
                    PaisEntrega = importEstoque.ED_ENTR_PAIS,
                    TipoLogradouroEntrega = importEstoque.ED_ENTR_TIPO,
                    CodigoAnvisa = importEstoque.NR_ANVISA,
                    CodigoDistribuidor = importEstoque.CD_DISTRIBUIDOR,
                    CodigoFarmaciaHospital = importEstoque.CD_FARMACIA,
                    CodigoProduto = importEstoque.CD_PRODUTO,
                    DataLote = importEstoque.DT_LOTE,
                    DataValidadeLote = importEstoque.DT_VALIDADE,
                    EstoqueProdutoId = estoqueProduto != null ? estoqueProduto.Id : 0,
                    NomeDistribuidor = importEstoque.NM_DISTRIBUIDOR,
                    NomeFarmaciaHospital = importEstoque.NM_FARMACIA,
                    NomeProduto = importEstoque.NM_PRODUTO,
                    NomeReduzidoFarmaciaHospital = importEstoque.NM_RED_FARMACIA,
                    NumeroLote = importEstoque.NR_LOTE,
                    QuantidadeLote = importEstoque.QT_LOTE,
                    QuantidadeVolumeLote = importEstoque.QT_VOLUME_LOTE,
                    TipoDistribuidor = importEstoque.TP_DISTRIBUIDOR,
                    TipoFarmaciaHospital = importEstoque.TP_FARMACIA,
                    TipoLog = importEstoque.TP_LOG,
                    DataCadastro = DateTime.Now,
                    DataAlteracao = DateTime.Now
                };
                // Inserts are only queued here. Nothing is written until the SaveChanges after the
                // loop.
                repImportEstoque.Insert(importEstoqueEntidade);
            }
            if (unit.SaveChanges() > 0) return true;
            return false;
        }

        #endregion

        #region ImportacaoTipoSanguineo
        /// <summary>
        /// Normalizes each blood-type record in place, queues it for insert, then saves the batch
        /// once. The result is true only when SaveChanges reports a positive count.
        /// </summary>
        public bool ImportarTipoSanguineoLote(ImportTipoSanguineo[] importTipoSanguineoList)
        {
            var unit = CreateUnitOfWork();
            var repImportTipoSangue = unit.GetRepImportTipoSanguineo();
            foreach (var importTipoSangue in importTipoSanguineoList)
            {
                PopularTipoSanguineo(importTipoSangue);
                var foiInserido = repImportTipoSangue.Insert(importTipoSangue);
            }

            if (unit.SaveChanges() > 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Stamps both dates with the current time, reduces the CRM fields to digits and fills each
        /// descriptive field from its numeric or letter code. Except for Precedencia, a code not
        /// listed leaves the text field as it was.
        /// </summary>
        private static void PopularTipoSanguineo(ImportTipoSanguineo importTipoSangue)
        {
            importTipoSangue.DataCadastro = DateTime.Now;
            importTipoSangue.DataAlteracao = DateTime.Now;
            // CRM values lose leading 'B' characters and are parsed. "B12345" becomes "12345",
            // leading zeros are dropped ("B00123" becomes "123"), and anything non-numeric becomes
            // "0".
            importTipoSangue.CrmRecepcao = RemoveB(importTipoSangue.CrmRecepcao).ToString();
            importTipoSangue.CrmSolicitante = RemoveB(importTipoSangue.CrmSolicitante).ToString();
            switch (importTipoSangue.CodAboRec)
            {
                case 1:
                    importTipoSangue.AboRec = "A";
                    break;
                case 2:
                    importTipoSangue.AboRec = "AB";
                    break;
                case 3:
                    importTipoSangue.AboRec = "B";
                    break;
                case 4:
                    importTipoSangue.AboRec = "O";
                    break;
            }

            switch (importTipoSangue.CodAboSol)
            {
                case 1:
                    importTipoSangue.AboSol = "A";
                    break;
                case 2:
                    importTipoSangue.AboSol = "AB";
                    break;
                case 3:
                    importTipoSangue.AboSol = "B";
                    break;
                case 4:
                    importTipoSangue.AboSol = "O";
                    break;
            }

            switch (importTipoSangue.CodAntiA)
            {
                case 1:
                    importTipoSangue.AntiA = "Desatualizado";
                    break;
                case 2:
                    importTipoSangue.AntiA = "Negativo";
                    break;
                case 3:
                    importTipoSangue.AntiA = "Positivo";
                    break;
            }

            switch (importTipoSangue.CodAntiB)
            {
                case 1:
                    importTipoSangue.AntiB = "Desatualizado";
                    break;
                case 2:
                    importTipoSangue.AntiB = "Negativo";
                    break;
                case 3:
                    importTipoSangue.AntiB = "Positivo";
                    break;
            }

            // CategoriaPaciente codes start at 0, unlike the ABO and antibody codes, which start
            // at 1.
            switch (importTipoSangue.CodCategoriaPaciente)
            {
                case 0:
                    importTipoSangue.CategoriaPaciente = "Filho";
                    break;
                case 1:
                    importTipoSangue.CategoriaPaciente = "Outros";
                    break;
                case 2:
                    importTipoSangue.CategoriaPaciente = "Pai/Mãe";
                    break;
                case 3:
                    importTipoSangue.CategoriaPaciente = "Marido/Mulher";
                    break;
                case 4:
                    importTipoSangue.CategoriaPaciente = "RN";
                    break;
            }

            // Conclusao codes also start at 0, with 0 meaning incomplete data.
            switch (importTipoSangue.CodConclusao)
            {
                case 0:
                    importTipoSangue.Conclusao = "Dados incompletos";
                    break;
                case 1:
                    importTipoSangue.Conclusao = "Sangue compatível para transfusão";
                    break;
                case 2:
                    importTipoSangue.Conclusao = "Sangue incompatível para transfusão";
                    break;
            }

            switch (importTipoSangue.CodFeatorRH)
            {
                case 1:
                    importTipoSangue.FatorRH = "Negativo";
                    break;
                case 2:
                    importTipoSangue.FatorRH = "Positivo";
                    break;
            }

            switch (importTipoSangue.CodFeatorSol)
            {
                case 1:
                    importTipoSangue.FeatorSol = "Negativo";
                    break;
                case 2:
                    importTipoSangue.FeatorSol = "Positivo";
                    break;
            }

            switch (importTipoSangue.CodGravidez)
            {
                case 1:
                    importTipoSangue.Gravidez = "Nao";
                    break;
                case 2:
                    importTipoSangue.Gravidez = "Sim";
                    break;
            }

            // The only switch with a default. Codes are compared as case-sensitive strings, so
            // "s", null or any other value gives "none".
            switch (importTipoSangue.CodPrecedencia)
            {
                case "S":
                    importTipoSangue.Precedencia = "Sim";
                    break;
                case "N":
                    importTipoSangue.Precedencia = "Nao";
                    break;
                default:
                    importTipoSangue.Precedencia = "none";
                    break;
            }

            switch (importTipoSangue.CodPrescricao)
            {
                case 1:
                    importTipoSangue.Prescricao = "Transfusão de hemácias";
                    break;
                case 2:
                    importTipoSangue.Prescricao = "Transfusão de plasma";
                    break;
                case 3:
                    importTipoSangue.Prescricao = "Transfusão de plaquetas";
                    break;
                case 4:
                    importTipoSangue.Prescricao = "Concentrado de hemácias";
                    break;
                case 5:
                    importTipoSangue.Prescricao = "Concentrado de leucócitos";
                    break;
                case 6:
                    importTipoSangue.Prescricao = "Hemoderivados";
                    break;
                case 7:
                    importTipoSangue.Prescricao = "Medula óssea";
                    break;
                case 8:
                    importTipoSangue.Prescricao = "Células progenidoras de sangue de cordão umbilical";
                    break;
                case 9:
                    importTipoSangue.Prescricao = "Sangue total";
                    break;
            }
        }
        /// <summary>
        /// Strips every leading uppercase 'B' and parses the rest as Int32, returning 0 when
        /// parsing fails. "BB42" gives 42, "b42" gives 0, a value beyond the Int32 range gives 0,
        /// and a null argument throws on TrimStart.
        /// </summary>
        private static int RemoveB(string stg)
        {
            int x = 0;
            if (Int32.TryParse(stg.TrimStart('B'), out x)) return x;
            return 0;
        }

        #endregion
    }
}
