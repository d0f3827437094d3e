/*
 * These members of the service class serve event and congress (APC) data: a user's paid events,
 * congress listings, APC activity enrollment, the congress named in configuration, certificates,
 * badges and receipts. Each public method passes an operation name, an optional argument and a
 * lambda to Execute, and the lambda works through the given unit to reach repositories and domain
 * objects. Three methods read the event id from the "EventoLiberadoAPC" setting, so they all
 * depend on that one configured event. Whether an inscription is paid is found by matching its
 * TokenCobranca against charges, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Business;
using Business.Domain;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SgunModels;
using SgunModels.Models;
using SgunModels.Reports;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Exception;
using Uol.PagSeguro.Resources;
using Uol.PagSeguro.Service;
using System.Net.Http;
using System.Web;
using System.Data.Entity;
using System.ServiceModel.Web;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
      
        public EstatisticasAnuidadeModel GetEstatisticasByAnuidadeBackup(EstatisticasFilterModel model)
        {
            // Hands the filter unchanged to GetEstatisticasByAnuidade, so both operations give the
            // same result for the same filter.
            return GetEstatisticasByAnuidade(model);
        }


        #region Eventos
        /// <summary>
        /// The int argument is a user id; it is resolved to a user whose Login is then matched
        /// against the LoginUsuario of inscriptions.
        /// </summary>
        public List<EventoModel> GetEventosPagosByUsuarioId(int model)
        {
            return Execute("GetEventosPagosByUsuarioId", model,
                unit =>
                {
                    var repUsuario = unit.GetRepUsuario();
                    var repCobranca = unit.GetRepCobranca();
                    var usuario = repUsuario.GetUsuarioById(model);
                    var repEvento = unit.GetRepEvento();
                    var repInscricao = unit.GetRepInscricao();
                    // Because && binds tighter than ||, the OrigemCobranca "Eventos" test limits
                    // only Assinaturas charges; Eventos and Extensao charges count whatever their
                    // origin. Charges join the user's inscriptions on lowercased tokens, and a
                    // null inscription token becomes "" before lowering. The distinct event ids
                    // stay a deferred query and are composed into the event query below.
                    var ids = repCobranca.Where(x => x.StatusCobranca == StatusCobranca.Paga &&
                        (x.AplicacaoId == (int)EnumAplicacao.Eventos || x.AplicacaoId == (int)EnumAplicacao.Extensao ||
                        x.AplicacaoId == (int)EnumAplicacao.Assinaturas && x.OrigemCobranca == "Eventos"))
                        .Join(unit.GetRepInscricao().Where(i => i.UsuarioEvento.LoginUsuario == usuario.Login),
                        c => c.TokenCobranca.ToLower(), i => (i.TokenCobranca ?? "").ToLower(),
                        (c, i) => new { i.EventoId })
                    .Select(x => x.EventoId).Distinct();

                    // Events whose id is among the paid ids, with the latest end date first.
                    var eventos = repEvento.Include("LocalEvento.EnderecoEvento")
                        .Where(x => ids.Contains(x.Id)).OrderByDescending(x => x.DataFinal);

                    var retorno = new List<EventoModel>();

                    foreach (var evento in eventos)
                    {
                        var eventoModel = new EventoModel();
                        // Takes every inscription this user has in the event, not only the one
                        // whose token matched a paid charge.
                        var inscricoes = repInscricao.Include("UsuarioEvento")
                            .Where(x => x.EventoId == evento.Id && x.UsuarioEvento.LoginUsuario == usuario.Login);
                        eventoModel.DataAtualizacao = evento.DataAtualizacao;
                        eventoModel.DataCadastro = evento.DataCadastro;
                        eventoModel.DataFinal = evento.DataFinal;
                        eventoModel.DataFinalInscricoesInternet = evento.DataFinalInscricoesInternet;
                        eventoModel.DataInicial = evento.DataInicial;
                        eventoModel.DataInicialInscricoesInternet = evento.DataInicialInscricoesInternet;
                        eventoModel.Descricao = evento.Descricao;
                        eventoModel.Id = evento.Id;
                        eventoModel.InscricaoNoLocal = evento.InscricaoNoLocal;
                        eventoModel.EntregaCrachaEmCasa = evento.EntregaCrachaEmCasa;
                        eventoModel.ValorSegundaViaCracha = evento.ValorSegundaViaCracha;
                        eventoModel.DataLimiteEntregaCracha = evento.DataLimiteEntregaCracha;
                        eventoModel.Inscricoes = inscricoes.ConvertChilds<List<InscricaoModel>>(unit);
                        eventoModel.IsDeleted = evento.IsDeleted;
                        eventoModel.LocalEvento = evento.LocalEvento.ConvertChilds<LocalEventoModel>(unit);
                        eventoModel.LocalEventoId = evento.LocalEventoId;
                        eventoModel.ModelosCertificado = evento.ModelosCertificado.ConvertChilds<List<ModeloCertificadoModel>>(unit);
                        eventoModel.NumeroVagas = evento.NumeroVagas;
                        eventoModel.PathImagemCertificado = evento.PathImagemCertificado;
                        eventoModel.PontuacaoCna = evento.PontuacaoCna;
                        // Keeps works where the user is the responsible person, or where the
                        // user's Login equals the presenter's or author's CPF field.
                        eventoModel.Trabalhos = evento.Trabalhos.Where(t => t.ResponsavelId == usuario.Id || t.CpfApresentador == usuario.Login || t.CpfAutor == usuario.Login).ConvertChilds<List<TrabalhoModel>>(unit);

                        retorno.Add(eventoModel);
                    }

                    return retorno;
                });
        }

        public List<EventoModel> GetAllCongressos()
        {
            return Execute("GetAllCongressos", null,
                unit =>
                {
                    // A congress here is any event whose Apc is not null, latest end date first.
                    return unit.GetRepEvento().Include("LocalEvento.EnderecoEvento")
                        .Where(x => x.Apc != null)
                        .OrderByDescending(x => x.DataFinal).ConvertChilds<List<EventoModel>>(unit);
                });
        }
        public List<EventoModel> GetAllEventsWithClasses()
        {
            return Execute("GetAllEventsWithClasses", null,
                unit =>
                {
                    // Events 11 and 12 are listed even when they have no Apc.
                    List<int> idsEventos = new List<int> { 11, 12 };
                    return unit.GetRepEvento().Include("LocalEvento.EnderecoEvento")
                        .Where(x => x.Apc != null || idsEventos.Contains(x.Id))
                        .OrderByDescending(x => x.DataFinal).ConvertChilds<List<EventoModel>>(unit);
                });
        }
        #endregion
        #region APC
        /// <summary>
        /// The int argument is an event id; the result is that event's Apc converted to a model,
        /// not the event itself.
        /// </summary>
        public EventoApcModel GetAPC(int model)
        {
            return Execute("GetAPC", null,
                unit =>
                {
                    return unit.GetRepEvento().GetEventoApcById(model).Apc.ConvertChilds<EventoApcModel>(unit);
                });
        }

        public List<ApcAtividadesInscricaoModel> GetAtividadesInscricaoAPC(EventoApcAtividadesModelFilter model)
        {
            return Execute("GetAtividadesInscricaoAPC", null,
                unit =>
                {
                    // Returns the user's activity enrollments whose activity belongs to the given
                    // APC id.
                    return unit.GetRepEventoApcInscricao().Where(x => x.UsuarioId == model.UsuarioId && x.Atividade.Apc.Id == model.ApcId).ConvertChilds<List<ApcAtividadesInscricaoModel>>(unit);
                });
        }

        /// <summary>
        /// Acts as a toggle: a positive Id removes the enrollment, zero or less adds it.
        /// </summary>
        public string AddRemoveAtividadesInscricaoAPC(ApcAtividadesInscricaoModel model)
        {
            return Execute("AddRemoveAtividadesInscricaoAPC", null,
                unit =>
                {
                    if (model.Id > 0)
                    {
                        // The row to delete is found by AtividadeId and UsuarioId, so model.Id
                        // only picks the branch; when no row matches, nothing is removed.
                        var apcAtividadesInscricao = unit.GetRepEventoApcInscricao().Where(x => x.AtividadeId == model.AtividadeId && x.UsuarioId == model.UsuarioId).FirstOrDefault();
                        if (apcAtividadesInscricao != null)
                            unit.GetRepEventoApcInscricao().Delete(apcAtividadesInscricao);
                    }
                    else
                    {
                        // Adds only when the user is not already enrolled in that activity, so
                        // repeated add calls leave one row.
                        if (!unit.GetRepEventoApcInscricao().Any(x => x.UsuarioId == model.UsuarioId && x.AtividadeId == model.AtividadeId))
                        {
                            var newApcAtividadesInscricao = new ApcAtividadesInscricao { UsuarioId = model.UsuarioId, AtividadeId = model.AtividadeId };
                            unit.GetRepEventoApcInscricao().Add(newApcAtividadesInscricao);
                        }
                    }

                    // One SaveChanges stores whichever change the branch made; when neither branch
                    // changed anything there is nothing pending to save.
                    unit.GetRepEventoApcInscricao().SaveChanges();
                    // The same success text comes back whether a row was added, removed or left as
                    // it was.
                    return "Ação executada com sucesso".ConvertChilds<string>(unit);
                });
        }
        #endregion
        #region Inscricao Vencedor Congresso

        /// <summary>
        /// The string argument is a login; the result is null unless the user has a paid
        /// inscription in the configured event.
        /// </summary>
        public InscricaoLiberadaModel GetCongressoLiberadoByUsuarioId(string model)
        {
            return Execute("GetCongressoLiberadoByUsuarioId", model,
                unit =>
                {
                    // Convert.ToInt32 gives 0 for a missing (null) setting and throws
                    // FormatException for text that is not a number.
                    var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                    var cobrancas = unit.GetRepCobranca()
                        .Where(x => x.StatusCobranca == StatusCobranca.Paga &&
                                    (x.AplicacaoId == (int)EnumAplicacao.Eventos ||
                                     x.AplicacaoId == (int)EnumAplicacao.Extensao));
                    var inscricao = unit.GetRepInscricao()
                        .Where(x => x.EventoId == eventoId && x.UsuarioEvento.LoginUsuario == model).FirstOrDefault();

                    // !All(token differs) is the same as Any(token equal): for an inscription
                    // token "AB12", a paid charge with "ab12" passes. An empty or blank
                    // inscription token fails before any charge is checked.
                    if (inscricao != null && !string.IsNullOrWhiteSpace(inscricao.TokenCobranca) &&
                        !cobrancas.All(x => x.TokenCobranca.ToLower() != inscricao.TokenCobranca.ToLower()))
                    {
                        var result = new InscricaoLiberadaModel();

                        result.InscricaoPaga = true;
                        // Apc access depends on the inscription's category: associates are looked
                        // up in the associate categories, everyone else in the non-associate ones,
                        // and the category must have AcessoApc set.
                        result.AcessoApc = inscricao.TipoAssociacao == TipoAssociacaoE.Associado
                            ? unit.GetAssociados().Any(x => x.Id == inscricao.CategoriaAssociado && x.AcessoApc)
                            : unit.GetNaoAssociados().Any(x => x.Id == inscricao.CategoriaAssociado && x.AcessoApc);

                        return result;
                    }
                    return null;
                });
        }

        public EventoModel GetCongressoLiberado()
        {
            return Execute("GetCongressoLiberado", null,
                unit =>
                {
                    var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                    // First throws InvalidOperationException when no event has the configured id,
                    // rather than returning null.
                    return unit.GetRepEvento().Include("CategoriaPrazoEvento").First(x => x.Id == eventoId).ConvertChilds<EventoModel>(unit);
                });
        }

        /// <summary>
        /// The list argument holds logins; only inscriptions in the configured event whose user
        /// login is in that list are returned.
        /// </summary>
        public List<InscricaoModel> GetInscricoesForCongressoLiberadoByLogins(List<string> model)
        {
            return Execute("GetInscricoesForCongressoLiberadoByLogins", model,
                unit =>
                {
                    var repCobranca = unit.GetRepCobranca();
                    var eventoId = Convert.ToInt32(UAppSettings.GetSetting("EventoLiberadoAPC"));
                    var inscricoes =
                        unit.GetRepInscricao().Include("UsuarioEvento")
                            .Where(x => x.EventoId == eventoId && model.Contains(x.UsuarioEvento.LoginUsuario)).ToList
                            ().ConvertChilds<List<InscricaoModel>>(unit);

                    // StatusCobranca is 0 when the inscription has no token or no charge has that
                    // token; otherwise it is the charge's status as an int. A found charge is
                    // looked up twice, once for the null test and once to read its status.
                    inscricoes.ForEach(
                        x =>
                            x.StatusCobranca = string.IsNullOrWhiteSpace(x.TokenCobranca)
                                ? 0
                                : repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca) == null ?
                                    0 :
                                    (int)repCobranca.GetCobrancaByTokenCobranca(x.TokenCobranca).StatusCobranca);

                    return inscricoes;
                });
        }
        #endregion
        #region Certificado Trabalho
        public string GetCertificado(CertificadoModel model, string path)
        {
            return Execute("GetCertificado", model,
                unit =>
                {
                    // A request passes when both event and user ids are positive, or when
                    // IsTrabalho is set whatever the ids are.
                    if ((model.EventoId > 0 && model.UsuarioId > 0) || model.IsTrabalho)
                    {
                        var eventoDomain = unit.GetEventoDomain();
                        // The given path is stored as the template in Modelo before the model is
                        // converted to the domain Certificado.
                        model.Modelo = path;
                        var arquivo = eventoDomain.GenerateCertificado(model.ConvertChilds<Certificado>());
                        // A null file from GenerateCertificado is reported as a certificate not
                        // yet released for printing.
                        if (arquivo == null)
                            return UMessage.SendMessage("Certificado Indisponível. O certificado ainda não foi liberado para impressão, tente novamente mais tarde.", UMessageType.Error);

                        return UMessage.SendMessage(arquivo, UMessageType.Success);
                    }

                    return UMessage.SendMessage("Erro ao gerar certificado. O id do evento é inválido.", UMessageType.Error);
                }
                );
        }

        public string GetCertificadoTrabalho(CertificadoTrabalhoModel model,string path)
        {
            return Execute("GetCertificadoTrabalho", model,
                unit =>
                {

                    var eventoDomain = unit.GetEventoDomain();
                    // A work is found by Sigla, ignoring case, and by the year of its event's
                    // start date; when several match, the first is used.
                    var trabalho = unit.GetRepTrabalho()
                        .Where(x => x.Sigla.ToLower() == model.Sigla.ToLower() && x.Evento.DataInicial.Year == model.Ano).FirstOrDefault();

                    if(trabalho != null)
                    {
                        // The certificate request carries only the template path, the work flag
                        // and the work id; no event or user id is set.
                        var modelCertificado = new CertificadoModel();
                        modelCertificado.Modelo = path;
                        modelCertificado.IsTrabalho = true;
                        modelCertificado.TrabalhoId = trabalho.Id;
                        var arquivo = eventoDomain.GenerateCertificado(modelCertificado.ConvertChilds<Certificado>());
                        if (arquivo == null)
                            return UMessage.SendMessage("Certificado Indisponível. O certificado ainda não foi liberado para impressão, tente novamente mais tarde.", UMessageType.Error);

                        return UMessage.SendMessage(arquivo, UMessageType.Success);
                    }
                    return UMessage.SendMessage("Dados inválido. Não foi possível identificar o trabalho.", UMessageType.Error);
                }
                );
        }

        /// <summary>
        /// Only Autores and Tema are copied onto the stored work; all other fields keep their saved
        /// values.
        /// </summary>
        public string EditTrabalho(TrabalhoModel model)
        {
            return Execute("EditTrabalho", model,
                unit =>
                {
                    if (model.Id > 0)
                    {
                        var repTrabalho = unit.GetRepTrabalho();
                        // First throws InvalidOperationException when no work has a positive id
                        // that matches.
                        var trabalho = repTrabalho.First(x => x.Id == model.Id);
                        trabalho.Autores = model.Autores;
                        trabalho.Tema = model.Tema;
                        repTrabalho.SaveChanges();
                        return UMessage.SendMessage("Trabalho salvo com Sucesso.", UMessageType.Success);
                    }

                    return UMessage.SendMessage("Erro ao gerar certificado. O id do trabalho é inválido.", UMessageType.Error);
                }
                );
        }
        #endregion

        #region Credenciamento

        public string GetCredencialPreInscrito(EventoCredencialModel model)
        {
            return Execute("GetCredencialPreInscrito", null,
                unit =>
                {
                    // For an operator whose saved print path differs from the one in the request,
                    // the saved path is updated before the badge is built; other callers print
                    // without any update.
                    if (model.Operador.IsOperator)
                    {
                        if (model.PathPrint != model.Operador.PathPrint)
                        {
                            unit.GetUsuarioDomain().UpdatePathPrint(model.Operador.IdUsuario, model.PathPrint);
                        }
                    }
                    // The badge is built by URelatorio from the request alone, and its string
                    // result is returned as is.
                    var printer = new URelatorio();
                    return printer.GetCredencialPreInscrito(model);
                });
        }

        public string GetCredencialEmCasa(EventoUsuarioModel model)
        {
            return Execute("GetCredencialEmCasa", null,
                unit =>
                {
                    // Uses no repository from the unit; the badge for delivery at home is built
                    // from the given user model alone.
                    var printer = new URelatorio();
                    return printer.GetCredencialPreInscritoCrachaEmCasa(model);
                });
        }

        #endregion

        #region Recibo
        public string GenerateRecibo(ReciboModel model)
        {
            return Execute("GenerateRecibo", model,
                unit =>
                {
                    // A charge id of zero or less is rejected with an error message before any
                    // domain call.
                    if (model.CobrancaId <= 0)
                        return UMessage.SendMessage("Erro ao gerar recibo. O id da cobrança é inválido.", UMessageType.Error);

                    var cobrancaDomain = unit.GetCobrancaDomain();
                    // Both the charge id and the requested template Modelo are handed to the
                    // charge domain, whose string result is returned as is.
                    return cobrancaDomain.GenerateRecibo(model.CobrancaId, model.Modelo);
                }
                );
        }
        public string GenerateRecibos(ReciboModel model)
        {
            return Execute("GenerateRecibos", model,
                unit =>
                {
                    // An empty id list is rejected with an error message; otherwise the ids and
                    // template go to the domain in a single call.
                    if (model.CobrancasIds.Count() <= 0)
                        return UMessage.SendMessage("Erro ao gerar recibo. Os ids das cobranças são inválidos.", UMessageType.Error);

                    var cobrancaDomain = unit.GetCobrancaDomain();
                    return cobrancaDomain.GenerateRecibos(model.CobrancasIds, model.Modelo);
                }
                );
        }
        #endregion
    }
}
