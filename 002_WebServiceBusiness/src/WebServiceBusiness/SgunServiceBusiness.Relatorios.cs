/*
 * Exposes service operations for reports, user and filter lookups, faculdades, notifications,
 * inscriptions, coupons and event statistics. Each one wraps its work in a call to Execute,
 * passing an operation name, an optional argument and a lambda that receives a unit. Inside the
 * lambda, the unit hands out repositories or a domain object, and entities read from them are
 * turned into models with ServiceUtils.ConvertChilds before being returned. Report methods never
 * touch the unit: each creates a new URelatorio, forwards selected fields of the incoming model
 * and returns its string unchanged. SaveFaculdade and the notification writes call SaveChanges on
 * the repository they modified before building a reply with UMessage.
 */
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using SgunModels.Models;
using SgunModels.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Gathers the full associated categories, non-associated categories and regionals into one
        /// model; each GetAll result is converted as a whole, with no filtering here.
        /// </summary>
        public UsuarioFiltroModel GetUserFilter()
        {
            return Execute<UsuarioFiltroModel>("GetUserFilter", null, unit => {
                var model = new UsuarioFiltroModel();

                var assocR = unit.GetAssociados();
                var nassocR = unit.GetNaoAssociados();
                var reg = unit.GetRepRegional();

                model.CategoriaAssociados = ServiceUtils.ConvertChilds<List<AssociadoModel>>(assocR.GetAll());
                model.CategoriaNaoAssociados = ServiceUtils.ConvertChilds<List<NaoAssociadoModel>>(nassocR.GetAll());
                model.Regionais = ServiceUtils.ConvertChilds<List<RegionalModel>>(reg.GetAll());

                return model;
            });
        }

        /// <summary>
        /// Converts the users whose ids are listed; unlike GetUserFilter, unit is also passed to
        /// ConvertChilds.
        /// </summary>
        public List<UsuarioModel> GetUsersByListId(List<int> model)
        {
            return Execute<List<UsuarioModel>>("GetUsersByListId", null,  unit => {
                return ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetUsersByListId(model), unit);
            });
        }

        /// <summary>
        /// Works like GetUsersByListId, but the users are selected by guid strings instead of
        /// integer ids.
        /// </summary>
        public List<UsuarioModel> GetUsersByListGuid(List<string> model)
        {
            return Execute<List<UsuarioModel>>("GetUsersByListGuid", null, unit => {
                return ServiceUtils.ConvertChilds<List<UsuarioModel>>(unit.GetRepUsuario().GetUsersByListGuid(model), unit);
            });
        }

        /// <summary>
        /// Forwards all thirteen fields of the MalaDiretaModel to URelatorio in the order its
        /// signature takes them, and returns the resulting string as it is.
        /// </summary>
        public string GetRelMalaDireta(MalaDiretaModel model)
        {
            return Execute<string>("GetRelMalaDireta", null, unit => {
                return new URelatorio().GetRelMalaDireta(model.Pdf, model.Status, model.Regional, model.Associacao, model.CategoriaAssociado,
                    model.CategoriaNaoAssociado, model.DataInicial, model.DataFinal, model.EnderecoInvalido, model.Path, model.Inativa, model.Link,
                    model.AnuidadeAno);
            });
        }

        /// <summary>
        /// The only report call here that takes a bare id instead of a model; userId is the sole
        /// input passed to URelatorio.
        /// </summary>
        public string GetAdressTickets(int userId)
        {
            return Execute<string>("GetAdressTickets", null, unit => {
                return new URelatorio().GetAdressTickets(userId);
            });
        }

        /// <summary>
        /// Uses the same fields as GetRelMalaDireta, minus Pdf and the two dates.
        /// </summary>
        public string GetRelAdimplentes(RelatorioAdimplentesModel model)
        {
            return Execute<string>("GetRelAdimplentes", null, unit => {
                return new URelatorio().GetRelAdimplentes(model.Status, model.Regional, model.Associacao, model.CategoriaAssociado,
                    model.CategoriaNaoAssociado, model.EnderecoInvalido, model.Path, model.Inativa, model.Link, model.AnuidadeAno);
            });
        }

        /// <summary>
        /// Only Path, Link and the ParticipantesSgunIds list reach URelatorio.
        /// </summary>
        public string GetRelPalestrantes(RelatorioParticipantesModel model)
        {
            return Execute<string>("GetRelPalestrantes", null, unit => {
                return new URelatorio().GetRelPalestrantes(model.Path, model.Link, model.ParticipantesSgunIds);
            });
        }

        public string GetRelCertificados(RelatorioCertificadosModel model)
        {
            return Execute<string>("GetRelCertificados", null, unit => {
                return new URelatorio().GetRelCertificados(model.Inativa, model.EventoId, model.Path, model.Link);
            });
        }

        public string GetRelCupons(CupomFiltroModel model)
        {
            return Execute<string>("GetRelCupons", null, unit => {
                return new URelatorio().GetRelCupons(model.EventoId, model.CategoriaId, model.ResponsavelId, model.Sigla, model.Path, model.Link);
            });
        }

        public string GetRelInscritos(RelatorioInscritosModel model)
        {
            // Unlike the report methods above, this one hands the model itself to Execute as the
            // second argument.
            return Execute<string>("GetRelInscritos", model, unit => {
                return new URelatorio().GetRelInscritos(model.EventoId, model.Associacao, model.CategoriaAssociado,
                    model.CategoriaNaoAssociado, model.Status, model.Inativa, model.Path, model.Link);
            });
        }

        public string GetRelAcompanhantes(RelatorioInscritosModel model)
        {
            return Execute<string>("GetRelAcompanhantes", model, unit => {
                // Only EventoId, Path and Link are used; the other RelatorioInscritosModel fields
                // are ignored.
                return new URelatorio().GetRelAcompanhantes(model.EventoId, model.Path, model.Link);
            });
        }

        public string GetRelNaoInscritos(RelatorioInscritosModel model)
        {
            return Execute<string>("GetRelNaoInscritos", model, unit => {
                // Takes the same filters as GetRelInscritos except Status, which this report does
                // not receive.
                return new URelatorio().GetRelNaoInscritos(model.EventoId, model.Associacao, model.CategoriaAssociado,
                    model.CategoriaNaoAssociado, model.Inativa, model.Path, model.Link);
            });
        }

        public string GetRelDoacoes(RelDoacoesModel model)
        {
            return Execute<string>("GetRelDoacoes", model, unit => {
                var urel = new URelatorio();

                // Modelo selects the report. A value of 1 calls GetRelDoacoesLaboratorios, which
                // takes only Path and Link. Any other value, including 0 or 2, calls GetRelDoacoes
                // filtered by Tipo and Regional.
                if (model.Modelo != 1)
                    return urel.GetRelDoacoes(model.Tipo, model.Regional, model.Path, model.Link);
                else
                    return urel.GetRelDoacoesLaboratorios(model.Path, model.Link);
            });
        }

        public string GetRelRepasseMelromex(MalaDiretaModel model)
        {
            return Execute<string>("GetRelRepasseMelromex", null, unit => {
                // Takes Regional, CategoriaAssociado, the date range, Inativa and AnuidadeAno from
                // the MalaDiretaModel. Its Associacao, CategoriaNaoAssociado, EnderecoInvalido,
                // Status and Pdf are not passed on.
                return new URelatorio().GetRelRepasseFebrasgo(model.Regional, model.CategoriaAssociado,
                    model.DataInicial, model.DataFinal, model.Inativa, model.Path, model.Link, model.AnuidadeAno);
            });
        }

        public string GetRelControleInscricoes(RelControleInscricoesModel model)
        {
            return Execute<string>("GetRelControleInscricoes", null, unit => {
                return new URelatorio().GetRelControleInscricoes(model.EventoId, model.Data, model.Path, model.Link);
            });
        }

        public string GetRelProblemasCadastrais(RelProblemasModel model)
        {
            return Execute<string>("GetRelProblemasCadastrais", null, unit => {
                // RelType goes to URelatorio unchanged; this method does not interpret it.
                return new URelatorio().GetRelProblemasCadastrais(model.Path, model.Link, model.RelType);
            });
        }

        public string GetRelFechamentoCaixa(RelatorioFechamentoCaixaModel model)
        {
            return Execute<string>("GetRelFechamentoCaixa", model, unit => {
                // Only the single date in model.Data, plus Path and Link, is passed on.
                return new URelatorio().GetRelFechamentoCaixa(model.Data, model.Path, model.Link);
            });
        }

        public PagamentoModel GetPagamentoByCobrancaId(int cobrancaId)
        {
            return Execute<PagamentoModel>("GetPagamentoByCobrancaId", null, unit => {
                // Include("Recebivel") is requested before filtering, so the payment's Recebivel
                // is loaded with it. Single makes the call throw unless exactly one payment
                // matches the Cobranca id: both zero matches and two matches fail.
                return ServiceUtils.ConvertChilds<PagamentoModel>(
                    unit.GetRepPagamento().Include("Recebivel").Where(x => x.Cobranca.Id == cobrancaId).Single());
            });
        }

        public string SaveFaculdade(FaculdadeModel model)
        {
            return Execute<string>("SaveFaculdade", null, unit => {
                // The model is converted to a Faculdade entity first. That same object is then
                // updated or added, and later supplies the Id for the reply.
                Faculdade faculdade = ServiceUtils.ConvertChilds<Faculdade>(model);

                var repoFaculdade = unit.GetRepFaculdade();

                // Id picks the operation: an Id of 7 updates the existing record, while 0 or any
                // negative value adds a new one.
                if (model.Id > 0)
                    repoFaculdade.Update(faculdade);
                else
                    repoFaculdade.Add(faculdade);

                repoFaculdade.SaveChanges();

                // The error check comes after SaveChanges, so anything UError recorded up to and
                // including the save is reported instead of the success message.
                if (UError.HasErrors())
                    return UMessage.SendErrors();
                else
                {
                    // The success payload is a two-item list: the message first, then the entity's
                    // Id as a string, read after SaveChanges.
                    List<string> success = new List<string>();
                    success.Add("Os dados da faculdade foram salvos com sucesso.");
                    success.Add(faculdade.Id.ToString());

                    return UMessage.SendSuccess(success);
                }
            });
        }

        public FaculdadeModel GetFaculdadeById(int model)
        {
            return Execute<FaculdadeModel>("GetFaculdadeById", model, unit => {
                return ServiceUtils.ConvertChilds<FaculdadeModel>(unit.GetRepFaculdade().GetFaculdade(model));
            });
        }

        public ListModel<NotificacaoModel> GetAllNotificacoes(ListModelWithFilter<NotificacaoFiltroModel> model)
        {
            return Execute<ListModel<NotificacaoModel>>("GetAllNotificacoes", model, unit => {

                var repositorio = unit.GetRepNotificacao();
                // The caller is resolved from the cookie in the filter. Only notifications whose
                // Usuario.Id matches that user are handed to UDataTable, with 25 as its second
                // argument.
                var user = unit.GetRepUsuario().GetUsuarioLogged(model.Filtro.userCookie);

                var dataTable = new UDataTable<Notificacao, NotificacaoModel>(repositorio.Where(x => x.Usuario.Id == user.Id), 25);

                return dataTable.GetResultModel(model, unit);
            });
        }

        public List<NotificacaoModel> GetLastNotificacoes(string model)
        {
            return Execute<List<NotificacaoModel>>("GetLastNotificacoes", model, unit => {
                // The string argument goes to GetJsonCookie, and only the Id of the result is
                // used; no GetUsuarioLogged lookup is made, unlike in the neighbouring
                // notification methods.
                return ServiceUtils.ConvertChilds<List<NotificacaoModel>>(unit.GetRepNotificacao().GetLastNotificacoes(unit.GetRepUsuario().GetJsonCookie(model).Id));
            });
        }

        public string ReadAllNotificacoes(LerNotificacaoModel model)
        {
            return Execute<string>("ReadAllNotificacoes", model, unit => {
                var repositorio = unit.GetRepNotificacao();
                var user = unit.GetRepUsuario().GetUsuarioLogged(model.UserCookie);

                // ReadNotificacoes receives the resolved user and the model's UltimaAtualizacao.
                // SaveChanges on the same repository follows before the success reply is built.
                repositorio.ReadNotificacoes(user, model.UltimaAtualizacao);
                repositorio.SaveChanges();
                return UMessage.SendSuccess("Notificações lidas com sucesso");
            });
        }

        public string DeleteNotificacao(int model)
        {
            return Execute<string>("DeleteNotificacao", model, unit => {
                var repositorio = unit.GetRepNotificacao();
                repositorio.Delete(model);
                repositorio.SaveChanges();
                return UMessage.SendSuccess("Notificação excluída com sucesso");
            });
        }

        public ListModel<InscricaoModel> GetAllInscricao(ListModel model)
        {
            return Execute<ListModel<InscricaoModel>>("GetAllInscricao", model, unit => {

                var repositorio = unit.GetRepInscricao();

                // Every inscription from GetAll goes to UDataTable with the same 25 used in
                // GetAllNotificacoes; no filter is applied first.
                var dataTable = new UDataTable<Data.Entities.Evento.Inscricao, InscricaoModel>(repositorio.GetAll(), 25);

                return dataTable.GetResultModel(model, unit);
            });
        }

        /*
        public ListModel<CupomItemListModel> GetAllCupom(ListModelWithFilter<CupomFiltroModel> model)
        {
            return Execute<ListModel<CupomItemListModel>>("GetAllCupom", model, unit => {

                return unit.GetRepCupom().GetCupons(model.Filtro.EventoId, model.Filtro.CategoriaId, model.Filtro.ResponsavelId, model.Filtro.Sigla);
            });
        }
        */

        public string UpdateCupom(CupomModel model)
        {
            return Execute<string>("UpdateCupom", model, unit => {

                var repositorio = unit.GetRepCupom();
                // The model is converted to a Cupom entity, and the repository's UpdateCupom
                // builds the reply string itself. That is why no SaveChanges or UMessage call
                // appears here.
                var cupom = ServiceUtils.ConvertChilds<Cupom>(model);
                return repositorio.UpdateCupom(cupom);
            });
        }

        public string DeleteCupom(int model)
        {
            return Execute<string>("DeleteCupom", model, unit => {
                // As with UpdateCupom, the reply string comes straight from the repository.
                return unit.GetRepCupom().DeleteCupom(model);
            });
        }

        public List<Data.Entities.Usuario> GetUsuariosCupom(int idCupom)
        {
            return Execute<List<Data.Entities.Usuario>>("GetUsuariosCupom", null, unit => {
                // Returns Data.Entities.Usuario entities from the event domain as they are,
                // without converting them to UsuarioModel.
                return unit.GetEventoDomain().GetUsuariosCupom(idCupom);
            });
        }

        public EstatisticasEventoModel GetEstatisticasByEvento(EstatisticasFilterModel model)
        {
            return Execute<EstatisticasEventoModel>("GetEstatisticasByEvento", model, unit => {
                // Only model.Filtros is passed to GetEstatisticasEvento; the unit supplied by
                // Execute goes unused.
                return GetEstatisticasEvento(model.Filtros);
            });
        }

        public EstatisticasEventoModel GetEstatisticasByEventoBackup(EstatisticasFilterModel model)
        {
            return Execute<EstatisticasEventoModel>("GetEstatisticasByEvento", model, unit => {
                // Runs the same body as GetEstatisticasByEvento.
                return GetEstatisticasEvento(model.Filtros);
            });
        }
    }
}
