/*
 * Exposes service operations for event and course registration with billing, annual fee
 * generation, notebook protocols, donations, attendance, membership checks and address completion.
 * Each public method passes a label and its request to Execute, along with a lambda that receives
 * a unit of work, takes repositories and domain objects from it, and builds the response string
 * through UMessage. Errors are collected with UError.AddMessage and read back with
 * UError.HasErrors, which chooses between SendErrors and SendSuccess; several steps skip their
 * work when errors are already recorded. Registration in the main event and in each course both go
 * through SaveInscricaoSGEAndFinalizaCobranca, and the main event id comes from the
 * "EventoLiberadoAPC" setting.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;

using UAppSettings = Business.Utils.UAppSettings;
using UMessage = Business.Utils.UMessage;
using UMessageType = Business.Utils.UMessageType;
using UEmail = Business.Utils.UEmail;
using UError = Business.Utils.UError;
using Itau = Business.Utils.Itau;

using Business;
using Business.Domain;
using Business.Repositories;
using Business.Financeiro;
using Data.Entities;
using Data.Entities.AcaoSocial;
using Data.Entities.Anuidade;
using Data.Entities.Caderno;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Lists the courses that require registration in the configured main event and have a
        /// price category for the caller's association type and category, and leaves out courses
        /// the user is already registered in.
        /// </summary>
        public string GetCursosDisponiveisByEvento(SgunModels.Models.EventoCredencialModel model)
        {
            return Execute("GetCursosDisponiveisByEvento", model, (unit) =>
            {
                List<SgunModels.Models.EventoSelectModel> list = new List<SgunModels.Models.EventoSelectModel>();
                RepEvento repEvento = unit.GetRepEvento();
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepEventoCategoriaPrazo repCategoria = unit.GetRepEventoCategoriaPrazo();
                var usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                var login = usuario?.Login;
                // Courses are linked to this event through RequerInscricaoEventoId, which is
                // matched below.
                var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                var minutos = Convert.ToInt32(UAppSettings.GetSetting("TempoAdicionalInscricaoSGE"));

                var tipoassociação = (TipoAssociacaoE)model.Associacao;
                // Moving the cutoff back by TempoAdicionalInscricaoSGE minutes keeps courses that
                // started only a little while ago. For example, with 30 minutes at 10:00, a course
                // starting at 09:45 stays in the list because 09:45 >= 09:30.
                var dateNow = DateTime.Now.AddMinutes(- minutos);
                var cursos = repEvento.Where(x => x.RequerInscricaoEventoId == eventoId).ToList();

                foreach (var evento in cursos)
                {
                    // The date test reads the course's own start date, not a deadline on the
                    // category, so it gives the same result for every category of one course.
                    var categoriaPrazo = evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == tipoassociação
                        && x.Categoria == model.CategoriaId
                        && x.Evento.DataInicial >= dateNow)
                        .FirstOrDefault();

                    if (categoriaPrazo != null)
                    {
                        // When the user id does not resolve, nothing is excluded and every course
                        // that matches is listed.
                        if (usuario != null)
                        {
                            if (evento.Inscricoes.Any(x => x.UsuarioEvento.LoginUsuario == usuario.Login))
                            {
                                continue;
                            }
                        }

                        // A NumeroVagas of zero counts as unlimited. A course with 20 places and
                        // 20 registrations is still listed, but with Vagas false.
                        list.Add(new SgunModels.Models.EventoSelectModel
                        {
                            Id = evento.Id,
                            Descricao = evento.Descricao,
                            Valor = categoriaPrazo.Valor,
                            Vagas = evento.NumeroVagas == 0 || evento.Inscricoes.Count() < evento.NumeroVagas ? true : false
                        });
                    }
                }

                // This lambda records no errors itself, so this branch depends only on what the
                // calls above added to UError.
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                else
                {
                    return UMessage.SendSuccess(list);
                }
            });

        }

        /// <summary>
        /// Registers the user in the configured main event, settles billing through the shared
        /// helper and then saves the unit.
        /// </summary>
        public string AddInscricaoSGE(SgunModels.Models.InscricaoSGEModel model)
        {
            return Execute("AddInscricaoSGE", model, (unit) =>
            {

                RepUsuario repUsuario = unit.GetRepUsuario();
                RepEvento repEvento = unit.GetRepEvento();
                RepInscricao repInscricao = unit.GetRepInscricao();
                // Skips the registration when errors are already recorded, and falls through to
                // SendErrors.
                if (!UError.HasErrors())
                {
                    var usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                    var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                    var inscricao = SaveInscricaoSGEAndFinalizaCobranca(eventoId, usuario, model, unit);

                    // A second save after the helper's own save. It persists anything still
                    // tracked on the unit.
                    repEvento.SaveChanges();
                }

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                else
                {
                    return UMessage.SendSuccess();
                }
            });
        }

        /// <summary>
        /// Creates the registration through EventoDomain and sets up its payment with an Itau
        /// boleto. When there is a positive net value and processing succeeds, it records a manual
        /// settlement that splits the discounted category price into a paid part and a discount
        /// part. When errors exist on entry, it returns an unsaved empty Inscricao.
        /// </summary>
        Inscricao SaveInscricaoSGEAndFinalizaCobranca(int eventoId, Usuario usuario, SgunModels.Models.InscricaoSGEModel model, UnitOfWork unit, decimal? desconto = 0)
        {
            // Starts with a new object so callers get a non-null value even when the error check
            // skips all the work.
            Inscricao inscricao = new Inscricao();

            if (!UError.HasErrors())
            {
                EventoDomain eventoDomain = unit.GetEventoDomain();
                RepEvento repEvento = unit.GetRepEvento();
                inscricao = eventoDomain.SaveInscricaoSGE(usuario, eventoId, (TipoAssociacaoE)model.TipoInscricaoId, model.CategoriaInscricaoId, model.InscricaoSGEId, model.Cupom, model.Observacao, model.Atendente, model.AnuidadePaga, model.FormaPagamento, model.CategoriaResidente);
                if (!UError.HasErrors())
                {
                    // A 100% coupon forces the net value to zero, so the condition below is false
                    // and no payment is processed or settled.
                    if (inscricao.PorcentagemDescontoCupom == 100)
                    {
                        inscricao.ValorLiquido = 0;
                    }

                    // The boleto assignor for the event's category and association type is filled
                    // in before the payment manager is built.
                    unit.GetRepEventoCategoriaPrazo().PopulaCedenteBoleto(inscricao.Evento, model.CategoriaInscricaoId, (TipoAssociacaoE)model.TipoInscricaoId);

                    var beneficiarioEvento = unit.GetRepBeneficiariosBoletoEvento().First(x => x.EventoId == eventoId) ?? new BeneficiariosBoletoEvento();

                    var gerenciadorPag = new GerenciadorFinanceiro(unit).Para(inscricao, usuario, 7, model.Atendente)
                        .ComBoleto<Itau>();

                    // Because of short-circuit evaluation, Processar runs only for registrations
                    // with a positive net value.
                    if (inscricao.ValorLiquido > 0 && gerenciadorPag.Processar())
                    {
                        // Uses the category with the latest Prazo for the registration's
                        // association type and category as the base price.
                        var categoriaPrazo = inscricao.Evento.CategoriaPrazoEvento.Where(x => x.TipoAssociacao == inscricao.TipoAssociacao && x.Categoria == inscricao.CategoriaAssociado)
                                            .OrderByDescending(x => x.Prazo).FirstOrDefault();
                        // The base price is reduced by the coupon percentage, as computed by the
                        // domain.
                        var v = eventoDomain.CalculaCategoriaPorPorcentagemDesconto(categoriaPrazo.Valor, inscricao.PorcentagemDescontoCupom);

                        // desconto is the amount paid by hand, and the rest of v becomes the
                        // discount. With v = 500: desconto 0 gives discount 500 and paid 0;
                        // desconto 200 gives discount 300 and paid 200; desconto 600 goes over v,
                        // so the next step sets discount 0 and paid 500.
                        var vDesconto = v - desconto.Value;
                        var cobrancaManualFormaPagamento = desconto.Value;

                        if (cobrancaManualFormaPagamento > v)
                        {
                            vDesconto = 0;
                            cobrancaManualFormaPagamento = v;
                        }

                        // Records the settlement at the current time, with the payment option cast
                        // from the model's FormaPagamento and the attendant as the operator.
                        gerenciadorPag.DarBaixaManual(cobrancaManualFormaPagamento, vDesconto, DateTime.Now, null, (OpcaoPagamento)model.FormaPagamento, model.Atendente);
                    }

                    // Saves whether or not a settlement was recorded.
                    repEvento.SaveChanges();

                }
            }
            return inscricao;
        }

        /// <summary>
        /// Registers the user in several courses. The user must already hold a registration in the
        /// configured main event, and every course is checked before any is saved.
        /// </summary>
        public string AddInscricaoCursosSGE(SgunModels.Models.InscricaoSGEModel model)
        {
            return Execute("AddInscricaoCursosSGE", model, (unit) =>
            {
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepInscricao repInscricao = unit.GetRepInscricao();
                RepEvento repEvento = unit.GetRepEvento();
                var usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                // When no user matches, no registration is attempted, and success is returned
                // unless earlier errors exist.
                if (usuario != null)
                {
                    var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                    var inscricao = repInscricao.GetInscricaoByUsuario(usuario.Login, eventoId);
                    if (inscricao == null){
                        UError.AddMessage("Para se inscrever nos cursos é necessário se inscrever no Congresso primeiramente.");
                    }
                    else
                    {
                        // The first pass only checks each course: it must exist, have a free place
                        // (a limit of zero means unlimited) and not already hold this user. Every
                        // failure is recorded, so the caller sees all the messages together.
                        foreach (var cursoId in model.Cursos)
                        {
                            var evento = repEvento.Where(x => x.Id == cursoId).FirstOrDefault();
                            if (evento == null)
                            {
                                UError.AddMessage("Curso inválido.");
                            }
                            else if (evento.NumeroVagas > 0 && evento.Inscricoes.Count() >= evento.NumeroVagas)
                            {
                                UError.AddMessage("Não há mais vagas para o Curso " + evento.Descricao);
                            }
                            else if (repInscricao.GetInscricaoByUsuario(usuario.Login, cursoId) != null)
                            {
                                UError.AddMessage("Usário já inscrito para o Curso " + evento.Descricao);
                            }
                        }

                        // The save loop runs only when the whole list passed, so no course is
                        // saved when any one of them failed validation.
                        if (!UError.HasErrors())
                        {
                            foreach (var cursoId in model.Cursos)
                            {
                                // The course id is passed as the event id with desconto 0.
                                // Following the split in the helper, the whole discounted price
                                // becomes discount and the manual payment is zero.
                                SaveInscricaoSGEAndFinalizaCobranca(cursoId, usuario, model, unit, 0);
                            }
                        }
                    }
                }
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                else
                {
                    return UMessage.SendSuccess();
                }
            });
        }

        /// <summary>
        /// For each user returned by GetUsuariosForGenerateAnuidade, generates a boleto for the
        /// latest annual fee if the user has none yet. When an unpaid charge then exists, it runs
        /// automatic settlement and marks AnuidadePaga false. An exception for one user is caught
        /// and recorded so the batch continues.
        /// </summary>
        public string GenerateAnuidadesSGE()
        {
            return Execute("GenerateAnuidadesSGE", null, (unit) =>
            {
                // Entity change detection is turned off for the batch and turned back on after the
                // loop.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
                var repUsuario = unit.GetRepUsuario();
                var anuidadeDomain = unit.GetAnuidadeDomain();
                var cDomain = unit.GetCobrancaDomain();
                var repCobranca = unit.GetRepCobranca();
                var anuidade = anuidadeDomain.GetLastAnuidade();
                // Takes the beneficiary configured for the current calendar year, and its id is
                // used for every generated boleto.
                var beneficiarioAnuidadeBoleto = anuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);

                repUsuario.GetUsuariosForGenerateAnuidade()
                        .ForEach(u =>
                        {
                            try
                            {
                                Business.Utils.URetornoProcessoDePagamento retorno = null;

                                // A fee is generated only when the user has no AnuidadeGerada for
                                // this anuidade.
                                if (u.Anuidades.All(x => x.AnuidadeId != anuidade.Id))
                                {
                                    // The user's current association is the relation with no
                                    // DataFim.
                                    var rel = u.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);
                                    if(rel.IsAgregado && (rel.IsAgregado && rel.ValidacaoGarnezo != ValidacaoGarnezo.Shadow)) //Se for agregado e não for shadow, não joga anuidade pra ele
                                    {
                                        //nada a fazer
                                    }
                                    else
                                    {
                                        // retorno stays null when the fee already existed or the
                                        // user was skipped, and those cases go on to the charge
                                        // lookup below.
                                        retorno = anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, anuidade, u, 1, beneficiarioAnuidadeBoleto.BeneficiarioBoletoId, false);
                                    }
                                }

                                // A result with no boleto HTML counts as a failure, and its
                                // message is recorded instead of looking up the charge.
                                if (retorno != null && string.IsNullOrWhiteSpace(retorno.HtmlBoleto))
                                {
                                    UError.AddMessage(retorno.Mensagem);
                                }
                                else
                                {
                                    // The fallback object avoids a null reference when the user
                                    // has no generated fee for this anuidade. Its token is then
                                    // looked up like any other.
                                    var anuidadeGerada = u.Anuidades.FirstOrDefault(x => x.AnuidadeId == anuidade.Id) ?? new Data.Entities.Anuidade.AnuidadeGerada();
                                    var cobranca = repCobranca.GetCobrancaByTokenCobranca(anuidadeGerada.TokenCobranca);

                                    // Charges already marked Paga are left alone.
                                    if (cobranca != null && cobranca.StatusCobranca != StatusCobranca.Paga)
                                    {
                                        // The payment manager uses the first active boleto record.
                                        var gerenciadorPag = new GerenciadorFinanceiro(unit)
                                            .ComBoleto<Business.Utils.Itau>(unit.GetRepBoleto().First(x => x.Ativo));

                                        if (gerenciadorPag.Processar())
                                        {
                                            // Settlement uses the charge's own discount and net
                                            // values. AnuidadePaga is set to false below whether
                                            // or not processing succeeded.
                                            gerenciadorPag.DarBaixaAutomatico(cobranca.ValorDesconto, cobranca.ValorLiquido, DateTime.Now, "");
                                        }
                                        u.AnuidadePaga = false;

                                        repUsuario.Update(u);
                                        // Saves per user, so the work done for earlier users
                                        // persists even when a later user fails.
                                        repUsuario.SaveChanges();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The message carries the user's name, login and exception text,
                                // and ends with a closing paragraph tag that fits the HTML output
                                // below.
                                UError.AddMessage(string.Format("Ao processar o usu\u00E1rio {0}({1}) ocorreu o seguinte erro : {2} </p>", u.Nome, u.Login, ex.Message));
                            }
                        });
                unit.GetContext().Configuration.AutoDetectChangesEnabled = true;

                if (UError.HasErrors())
                {
                    // Returns the errors joined with <br/> as a plain string, and a plain text
                    // message on success, not a UMessage envelope.
                    return UError.GetErrors("<br/>", "{0}");
                }
                else
                {
                    return "Todas as Anuidades Geradas com sucesso.";
                }
            });
        }

        /// <summary>
        /// Maps an external SGE registration id to the local registration id.
        /// </summary>
        public string GetCodigoInscricaoBySGEId(int model)
        {
            return Execute("GetCodigoInscricaoBySGEId", model, (unit) =>
            {
                var inscricao = unit.GetRepInscricao().First(x => x.InscricaoSGEId == model);
                // When there is no match, a message is recorded, and the error branch returns
                // before inscricao.Id is read.
                if (inscricao == null)
                {
                    UError.AddMessage("Inscrição não existe no SGUn.");
                }
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                else
                {
                    return UMessage.SendSuccess(inscricao.Id);
                }
            });
        }

        /// <summary>
        /// Returns the trade name and the legal name, in that order, for a company with exactly
        /// this CNPJ. No formatting is normalized before the comparison.
        /// </summary>
        public string GetEmpresaCadernoByCnpj(string model)
        {
            return Execute("GetEmpresaCadernoByCnpj", model, (unit) =>
            {
                var empresa = unit.GetRepEmpresaCaderno().First(x => x.Cnpj.Equals(model));

                if (empresa != null)
                {
                    return UMessage.SendSuccess(new string[] { empresa.NomeFantasia, empresa.RazaoSocial });
                }
                else
                {
                    // A CNPJ that is not found is answered directly with an error-typed message,
                    // without going through UError.
                    return UMessage.SendMessage("<p>Seu CNPJ não foi encontrado!</p><br><strong>Obs.</strong> Por favor entre em contato com a GARNEZO através do e-mail credenciamento@garnezo.example para solicitar seu credenciamento.", UMessageType.Error);
                }
            });
        }

        /// <summary>
        /// Converts the model to a ProtocoloCaderno, saves it with the current time when IsInvalid
        /// returns false, and on success echoes pathCaderno back unchanged.
        /// </summary>
        public string SaveProtocoloCaderno(SgunModels.Models.ProtocoloCadernoModel model, string pathCaderno)
        {
            return Execute("SaveProtocoloCaderno", model, (unit) =>
            {
                RepProtocoloCaderno repProtocolo = unit.GetRepProtocoloCaderno();
                try
                {
                    var protocolo = Business.Utils.ServiceUtils.ConvertChilds<ProtocoloCaderno>(model);
                    // When IsInvalid returns true nothing is saved, and the response is still
                    // success unless errors were recorded in UError.
                    if (!repProtocolo.IsInvalid(protocolo))
                    {
                        protocolo.DataCadastro = DateTime.Now;
                        repProtocolo.Add(protocolo);
                        repProtocolo.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from conversion or saving become UError messages, so the caller
                    // gets SendErrors instead of an exception.
                    UError.AddMessage(ex.Message);
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess(pathCaderno);
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });

        }

        /// <summary>
        /// Converts the donation model, attaches the delivery regional and hands the entity to the
        /// repository, which saves it and sends the email.
        /// </summary>
        public string SaveDoacao(SgunModels.Models.AcaoSocial.DoacaoModel model)
        {
            return Execute("SaveDoacao", model, (unit) =>
            {
                RepDoacao repDoacao = unit.GetRepDoacao();
                RepRegional repRegional = unit.GetRepRegional();
                try
                {
                    Doacao doacao = Business.Utils.ServiceUtils.ConvertChilds<Doacao>(model);
                    // When RegionalEntregaId is missing, 0 is passed to GetRegional.
                    doacao.RegionalEntrega = repRegional.GetRegional(model.RegionalEntregaId ?? 0);
                    repDoacao.SaveNewAndSendEmail(doacao);
                }
                catch (Exception ex)
                {
                    UError.AddMessage(ex.Message);
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Saves a laboratory donation with the first beneficiary of the latest annual fee and
        /// returns doacao.CobrancaId as it stands after saving.
        /// </summary>
        public string SaveDoacaoLaboratorio(SgunModels.Models.DoacaoLaboratorioModel model)
        {
            return Execute("SaveDoacaoLaboratorio", model, (unit) =>
            {
                RepDoacaoLaboratorio repDoacao = unit.GetRepDoacaoLaboratorio();
                var cDomain = unit.GetCobrancaDomain();

                // The conversion is outside the try block, so an exception here is not turned into
                // a UError message by this lambda.
                var doacao = Business.Utils.ServiceUtils.ConvertChilds<DoacaoLaboratorio>(model);
                try
                {
                    var anuidadeAtual = unit.GetAnuidadeDomain().GetLastAnuidade();
                    var beneficiarioAnuidadeBoleto = anuidadeAtual.BeneficiariosBoletoAnuidade.FirstOrDefault();
                    repDoacao.SaveNewAndSendEmail(doacao, beneficiarioAnuidadeBoleto.BeneficiarioBoleto, unit.GetCobrancaDomain());
                }
                catch (Exception ex)
                {
                    UError.AddMessage(ex.Message);
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess(doacao.CobrancaId);
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Returns the domain's result string as it is, without checking UError.
        /// </summary>
        public string UpdatePresencas(SgunModels.Models.UpdatePresencaModel model)
        {
            return Execute("UpdatePresencas", model, (unit) =>
            {
                var eventoDomain = unit.GetEventoDomain();
                var result = eventoDomain.UpdatePresencas(model.EventoId, model.Guids);

                return result;
            });
        }

        /// <summary>
        /// Runs the domain's update of aggregated members and reports the outcome through UError.
        /// </summary>
        public string AtualizarAgregados()
        {
            return Execute("UpdatePresencas", null, (unit) =>
            {
                var usuarioDomain = unit.GetUsuarioDomain();

                usuarioDomain.AtualizarAgregados();

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Agregados atualizados com sucesso");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Runs the domain's yearly category update and reports the outcome through UError.
        /// </summary>
        public string AtualizarCategoriasAnual()
        {
            return Execute("AtualizarCategoriasAnual", null, (unit) =>
            {
                var usuarioDomain = unit.GetUsuarioDomain();

                usuarioDomain.AtualizarCategoriasAnual();

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Categorias atualizadas com sucesso");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Confirms attendance for one registration id through EventoDomain.
        /// </summary>
        public string ConfirmarPresenaByInscricaoId(int model)
        {
            return Execute("ConfirmarPresenaByInscricaoId", model, (unit) =>
            {
                var eventoDomain = unit.GetEventoDomain();
                eventoDomain.ConfirmarPresenaByInscricaoId(model);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Presença confirmada com sucesso");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }
        
        /// <summary>
        /// Confirms attendance for each registration id in the list through EventoDomain, with one
        /// response for the whole call.
        /// </summary>
        public string ConfirmarPresenaByListInscricaoId(List<int> model)
        {
            return Execute("ConfirmarPresenaByListInscricaoId", model, (unit) =>
            {
                var eventoDomain = unit.GetEventoDomain();
                eventoDomain.ConfirmarPresenaByListInscricaoId(model);

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Presença confirmada com sucesso");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            });
        }

        /// <summary>
        /// Starts filling in missing state and city on three address tables in the background and
        /// returns at once. Each address with a CEP but an empty state or city is looked up in the
        /// CEP service, and the result is written back and saved row by row.
        /// </summary>
        public string AtualizaEnderecoUsuarios()
        {
            // Binding Execute to the AsyncExecute delegate lets BeginInvoke run it on a thread
            // pool thread. No callback is given, so nothing collects its result.
            AsyncExecute task = Execute;
            _test = true;

            task.BeginInvoke("AtualizaEnderecoUsuarios", null, (unit) =>
            {
                RepEndereco repEndereco = unit.GetRepEndereco();
                RepEnderecoEvento repEnderecoEvento = unit.GetRepEnderecoEvento();
                RepUsuarioEvento repUsuarioEvento = unit.GetRepUsuarioEvento();
                RepUsuarioCobranca repUsuarioCobranca = unit.GetRepUsuarioCobranca();
                RepEnderecoCobranca repEnderecoCobranca = unit.GetRepEnderecoCobranca();

                // Selects rows that have a CEP but are missing the state or the city, where null
                // and empty both count as missing.
                var endereco = repEndereco.Where(x => x.Cep != null && (x.Estado == null || x.Estado == string.Empty || x.Cidade == null || x.Cidade == string.Empty)).ToList();
                endereco.ForEach(end =>
                {
                    // When the service returns no item, the fallback model has a null Estado, so
                    // the check below leaves the row unchanged.
                    var model = (SgunModels.ConsumeService.Request<List<SgunModels.Models.ConsultaCepModel>>("https://correios.garnezo.example/Correios.svc/consultacep/" + end.Cep, null, "application/json", "https://sgun.garnezo.example")).FirstOrDefault() ?? new SgunModels.Models.ConsultaCepModel();
                    if (model != null && model.Estado != null)
                    {
                        end.Estado = model.Estado;
                        // City is taken from the service's Municipio field.
                        end.Cidade = model.Municipio;
                        repEndereco.Update(end);
                        // Saves each row on its own, so addresses already updated stay saved if a
                        // later lookup fails.
                        repEndereco.SaveChanges();
                    }
                });

                // Same lookup and update for event addresses.
                var EnderecoEvento = repEnderecoEvento.Where(x => x.Cep != null && (x.Estado == null || x.Estado == string.Empty || x.Cidade == null || x.Cidade == string.Empty)).ToList();
                EnderecoEvento.ForEach(end =>
                {
                    var model = (SgunModels.ConsumeService.Request<List<SgunModels.Models.ConsultaCepModel>>("https://correios.garnezo.example/Correios.svc/consultacep/" + end.Cep, null, "application/json", "https://sgun.garnezo.example")).FirstOrDefault() ?? new SgunModels.Models.ConsultaCepModel();
                    if (model != null && model.Estado != null)
                    {
                        end.Estado = model.Estado;
                        end.Cidade = model.Municipio;
                        repEnderecoEvento.Update(end);
                        repEnderecoEvento.SaveChanges();
                    }
                });

                // Same lookup and update for billing addresses.
                var EnderecoCobranca = repEnderecoCobranca.Where(x => x.Cep != null && (x.Estado == null || x.Estado == string.Empty || x.Cidade == null || x.Cidade == string.Empty)).ToList();
                EnderecoCobranca.ForEach(end =>
                {
                    var model = (SgunModels.ConsumeService.Request<List<SgunModels.Models.ConsultaCepModel>>("https://correios.garnezo.example/Correios.svc/consultacep/" + end.Cep, null, "application/json", "https://sgun.garnezo.example")).FirstOrDefault() ?? new SgunModels.Models.ConsultaCepModel();
                    if (model != null && model.Estado != null)
                    {
                        end.Estado = model.Estado;
                        end.Cidade = model.Municipio;
                        repEnderecoCobranca.Update(end);
                        repEnderecoCobranca.SaveChanges();
                    }
                });

                // This result is produced inside the background call. The outer method does not
                // wait for it or read it.
                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("Presença confirmada com sucesso");
                }
                else
                {
                    return UMessage.SendErrors();
                }
            }, null, null);

            // Returned without waiting for the background work, so some or all addresses may still
            // be pending.
            return UMessage.SendSuccess("Endereços estão sendo atualizados, aguarde a notificação.");
        }

        /// <summary>
        /// Returns the repository's membership check for the user id directly as a bool.
        /// </summary>
        public bool IsSocio(int model)
        {
            return Execute("IsSocio", model, (unit) =>
            {
                return unit.GetRepUsuario().CheckIsSocioByUsuarioId(model);
            });
        }

        /// <summary>
        /// Returns the domain's associate check for the user id directly as a bool.
        /// </summary>
        public bool IsAdimplente(int model)
        {
            return Execute("IsAdimplente", model, (unit) =>
            {
                return unit.GetUsuarioDomain().CheckIsAssociadoByUsuarioId(model);
            });
        }

        /// <summary>
        /// Takes the latest category that the domain finds for this user in the event and converts
        /// it into the service model.
        /// </summary>
        public SgunModels.Models.EventoCategoriaPrazoModel GetCategoriaInscricaoToUsuarioInEvento(SgunModels.Models.UsuarioAndEventoModel model)
        {
            return Execute("GetCategoriaInscricaoToUsuarioInEvento", model, (unit) =>
            {
                var eventoDomain = unit.GetEventoDomain();
                var categoria = eventoDomain.GetLastCategoriaToUsuario(model.UsuarioId, model.EventoId);

                return Business.Utils.ServiceUtils.ConvertChilds<SgunModels.Models.EventoCategoriaPrazoModel>(categoria);

            });
        }
    }
}
