/*
 * Exposes service operations for event registration listings, annual fees (anuidades), their
 * per-category deadline and value rows, and the boleto and card beneficiaries linked to fees and
 * events. Most methods hand Execute an operation name, the input and a lambda that receives a unit
 * of work. Each lambda takes repositories and domains from that unit, maps between models and
 * entities with ConvertChilds, and returns a model or a message string built by UMessage. Errors
 * gathered in UError are checked after domain calls to choose between success and error messages.
 * RegenerateAnuidade opens its own UnitOfWork, and batch fee generation runs in the background and
 * reports through admin notifications.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Timers;
using SgunModels.Models;
using Business;
using Business.Domain;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using DateTime = System.DateTime;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        #region Evento

        /// <summary>
        /// Returns one page of registrations for the event named in the filter, with each row's
        /// charge status filled in.
        /// </summary>
        public ListModel<InscricaoModel> GetInscricaoByFilter(ListModelWithFilter<InscricaoFiltroModel> model)
        {
            return Execute("GetInscricaoByFilter", model, unit =>
            {
                var repIns = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();

                // Change tracking is switched off for the duration of this read-only query and
                // switched back on before the normal return, so the context's setting is left as
                // it was found for later work on the same unit.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;

                var filtro = model.Filtro.ConvertChilds<InscricaoFiltro>();
                // The free-text search is cleared on the incoming model before it reaches
                // GetResultModel, so only the typed filter and the event narrow the rows.
                model.Search = "";

                var evento = unit.GetRepEvento().GetEventoById(model.Filtro.EventoId);

                // The event entity is loaded first because the repository filter takes it
                // alongside the converted filter; UDataTable then pages the query and maps rows to
                // InscricaoModel.
                var taskrep = new UDataTable<Inscricao, InscricaoModel>(repIns.GetInscricaoByFilter(filtro, evento), 25);
                var obj = taskrep.GetResultModel(model, unit, true);

                // Runs on the paged list only, so the per-row status lookup costs one repository
                // call per row on the page, not per matching registration.
                obj.List.ForEach(x =>
                {
                    // A registration without a charge token gets status 0 and no lookup; any
                    // non-blank token is resolved through the charge repository.
                    x.StatusCobranca = string.IsNullOrWhiteSpace(x.TokenCobranca)
                            ? 0
                            : repCobranca.GetStatusCobranca(x.TokenCobranca);
                });

                unit.GetContext().Configuration.AutoDetectChangesEnabled = true;
                return obj;
            });
        }

        #endregion

        #region Anuidade

        /// <summary>
        /// Creates a fee year and, when the domain accepts it, rolls users into the new year and
        /// refreshes their annual categories; returns the new id with a success text, or the
        /// collected errors.
        /// </summary>
        public string AddAnuidade(AnuidadeModel model)
        {
            return Execute("AddAnuidade", model, unit =>
            {
                var rep = unit.GetRepAnuidade();
                var dom = unit.GetAnuidadeDomain();
                var usrDom = unit.GetUsuarioDomain();
                var anuidade = model.ConvertChilds<Anuidade>();
                // The latest existing fee is read before the new one is added, so it still refers
                // to the previous year rather than the one being created.
                var lastAnuidade = rep.GetLastAnuidade();

                // Validation failures stop the method here, before the domain add or any per-user
                // year generation runs.
                if (rep.IsInvalid(anuidade)) return UMessage.SendMessage(UError.ListErrors(), UMessageType.Error);

                if (dom.AddAnuidade(anuidade))
                {
                    // When no fee existed yet, 0 is passed as the previous year so the user domain
                    // receives a definite value instead of a null reference.
                    usrDom.GenerateNewYear(lastAnuidade != null ? lastAnuidade.AnoAnuidade : 0, anuidade.AnoAnuidade);
                    usrDom.AtualizarCategoriasAnual(anuidade.AnoAnuidade);
                }

                // Checked after the domain calls because they report problems through UError
                // rather than through their return values; the success payload is a two-element
                // array of the new id and the message.
                return !(UError.HasErrors())
                        ? UMessage.SendMessage(
                                new[]
                        {
                            anuidade.Id.ToString(),
                            "Anuidade adicionada com sucesso"
                        },
                                UMessageType.Success)
                        : UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Bypasses Execute and manages its UnitOfWork with using, so the unit is disposed when the
        /// method returns; the reply depends only on whether UError holds errors at that moment.
        /// </summary>
        public string RegenerateAnuidade(int ano)
        {
            using (var unit = new UnitOfWork())
            {
                var usrDom = unit.GetUsuarioDomain();

                return !(UError.HasErrors())
                        ? UMessage.SendMessage("Anuidade atualizada com sucesso", UMessageType.Success)
                        : UMessage.SendErrors();
            }
        }

        /// <summary>
        /// Maps the incoming model to an entity and lets the fee domain apply the update and build
        /// the reply message.
        /// </summary>
        public string UpdateAnuidade(AnuidadeModel model)
        {
            return Execute("UpdateAnuidade", model, unit =>
            {
                var dom = unit.GetAnuidadeDomain();
                var anuidade = model.ConvertChilds<Anuidade>();
                return dom.UpdateAnuidade(anuidade);
            });
        }

        /// <summary>
        /// Converts the whole list of category deadline rows in one call and passes it with the
        /// parent fee id to the domain, which adds them and produces the reply.
        /// </summary>
        public string AddAnuidadeCategoriaPrazo(AnuidadeCategoriaPrazoAddModel model)
        {
            return Execute("AddAnuidadeCategoriaPrazo", model, unit =>
            {
                var dom = unit.GetAnuidadeDomain();
                var list = model.ListCategoriaPrazo.ConvertChilds<IEnumerable<AnuidadeCategoriaPrazo>>();

                return dom.AnuidadeCategoriaPrazoAdd(model.AnuidadeId, list);
            });
        }

        /// <summary>
        /// Updates an existing category deadline row by copying the editable fields onto the stored
        /// entity, so fields absent from the model keep their stored values.
        /// </summary>
        public string UpdateAnuidadeCategoriaPrazo(AnuidadeCategoriaPrazoModel model)
        {
            return Execute("UpdateAnuidadeCategoriaPrazo", model, unit =>
            {
                var acp = unit.GetRepAnuidadeCategoriaPrazo();
                // The category display name is looked up from the category id and stored on the
                // row, so the denormalized name follows any category change.
                var nomeCat = unit.GetAssociados().GetAssociadoNameById(model.CategoriaAssociado);

                var obj = acp.GetAnuidadeCategoriaPrazoById(model.Id);
                obj.CategoriaAssociado = model.CategoriaAssociado;
                obj.Prazo = model.Prazo;
                obj.ValorMelromex = model.ValorMelromex;
                obj.ValorGarnezo = model.ValorGarnezo;
                obj.CategoriaAssociadoNome = nomeCat;

                // Validation runs on the fully updated entity; invalid rows return the UError
                // messages without calling the repository update.
                if (acp.IsInvalid(obj))
                    return UMessage.SendErrors();

                return acp.UpdateAnuidadeCategoriaPrazo(obj);
            });
        }

        /// <summary>
        /// Passes the list of row ids straight to the repository, which removes them and builds the
        /// reply.
        /// </summary>
        public string RemoveAnuidadeCategoriaPrazo(IEnumerable<int> model)
        {
            return Execute("RemoveAnuidadeCategoriaPrazo", model, unit =>
            {
                var acp = unit.GetRepAnuidadeCategoriaPrazo();

                return acp.AnuidadeCategoriaPrazoRemove(model);
            });
        }

        /// <summary>
        /// Starts batch fee generation for one fee and application on another thread and returns at
        /// once; the caller learns the outcome only through notifications.
        /// </summary>
        public string GenerateAnuidadesEmLote(int anuidadeId, int aplicacaoId)
        {
            var asyncCaller = new AsyncExecute(Execute<string>);
            _test = true;
            // BeginInvoke queues Execute asynchronously with no completion callback or state, so
            // the returned string and any failure are not observed here.
            asyncCaller.BeginInvoke(
                    "GenerateAnuidadesEmLote", new[] {anuidadeId, aplicacaoId},
                    unit =>
                    {
                        // Domain processing runs first and the fee repository is saved before
                        // notifications are built, so the notifications reflect the state after
                        // the batch.
                        unit.GetAnuidadeDomain().IniciaProcessoDeAnuidadesEmLote(unit, anuidadeId, aplicacaoId);
                        unit.GetRepAnuidade().SaveChanges();

                        var repNot = unit.GetRepNotificacao();

                        // Every admin user receives one notification: either the UError messages
                        // joined with line breaks under a failure heading, or a success text.
                        unit.GetRepUsuario().Where(x => x.IsAdmin).ToList().ForEach(x =>
                        {
                            repNot.Add(
                                    x,
                                    UError.HasErrors()
                                            ? "Ocorreram os seguintes erros ao tentar gerar o lote de anuidades: <br />" +
                                              UError.GetErrors("</br>", "{0}")
                                            : "O lote de anuidades foi gerado com sucesso.");
                        });

                        // Notifications are persisted with a separate save after the loop, so all
                        // admins are written together once the fee changes are already stored.
                        repNot.SaveChanges();

                        return "";
                    }, null, null);

            return UMessage.SendSuccess("Anuidades estão sendo geradas, aguarde a notificação de finalização do processo.");
        }

        /// <summary>
        /// Generates a single fee charge for one user and returns the payment outcome mapped to a
        /// model.
        /// </summary>
        public RetornoProcessoDePagamentoModel GenerateAnuidadeUnica(GeraAnuidadeModel model)
        {
            return Execute("GenerateAnuidadeUnica", model, unit =>
            {
                var dom = unit.GetAnuidadeDomain();
                var cart = model.CedenteCartao.ConvertChilds<CedenteCartao>();
                // With no card supplied the security code defaults to "0", so the domain always
                // receives a string; the card itself is still converted from the possibly null
                // model.
                var seg = model.CedenteCartao != null ? model.CedenteCartao.CodigoSeguranca : "0";

                // All ids, the card data, the attendant and the document-requirement flag pass
                // through unchanged to the domain, which performs the generation within this unit.
                return dom.GeraAnuidadeUnica(unit, model.AnuidadeId, model.UsuarioId, model.AplicacaoId, model.BeneficiarioBoletoId, model.BeneficiarioCartaoId, cart, seg, true, model.Atendente, model.ValidateRequerDocumento).ConvertChilds<RetornoProcessoDePagamentoModel>();
            });
        }

        public AnuidadeModel GetAnuidadeById(int id)
        {
            return Execute("GetAnuidadeById", id, unit =>
            {
                var rep = unit.GetRepAnuidade();
                // An id of zero or less returns an empty model without touching the repository,
                // which lets callers use the same call for a blank form.
                return id > 0 ? rep.GetAnuidadeById(id).ConvertChilds<AnuidadeModel>() : new AnuidadeModel();
            });
        }

        #endregion

        #region Beneficiarios

        /// <summary>
        /// Returns every boleto beneficiary and every card beneficiary in one model for fee
        /// screens.
        /// </summary>
        public BeneficiariosAnuidadeModel GetBeneficiariosAnuidade()
        {
            return Execute("GetBeneficiariosAnuidade", null, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();
                var repBC = unit.GetRepBeneficiarioCartao();

                var obj = new BeneficiariosAnuidadeModel
                {
                    BeneficiariosBoleto = repBB.GetAll().ConvertChilds<List<BeneficiarioBoletoModel>>(),
                    BeneficiariosCartao = repBC.GetAll().ConvertChilds<List<BeneficiarioCartaoModel>>()
                };

                return obj;
            });
        }

        /// <summary>
        /// Builds the same two complete lists as GetBeneficiariosAnuidade but wraps them in the
        /// event model type.
        /// </summary>
        public BeneficiariosEventoModel GetBeneficiariosEvento()
        {
            return Execute("GetBeneficiariosEvento", null, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();
                var repBC = unit.GetRepBeneficiarioCartao();

                var obj = new BeneficiariosEventoModel
                {
                    BeneficiariosBoleto = repBB.GetAll().ConvertChilds<List<BeneficiarioBoletoModel>>(),
                    BeneficiariosCartao = repBC.GetAll().ConvertChilds<List<BeneficiarioCartaoModel>>()
                };

                return obj;
            });
        }

        /// <summary>
        /// Returns all boleto beneficiaries mapped to models, with no filtering or ordering applied
        /// here.
        /// </summary>
        public List<BeneficiarioBoletoModel> GetAllBeneficiarioBoleto()
        {
            return Execute("GetAllBeneficiarioBoleto", null, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();

                var obj = repBB.GetAll().ConvertChilds<List<BeneficiarioBoletoModel>>();

                return obj;
            });
        }

        /// <summary>
        /// Returns all card beneficiaries mapped to models, with no filtering or ordering applied
        /// here.
        /// </summary>
        public List<BeneficiarioCartaoModel> GetAllBeneficiarioCartao()
        {
            return Execute("GetAllBeneficiarioCartao", null, unit =>
            {
                var repBB = unit.GetRepBeneficiarioCartao();

                var obj = repBB.GetAll().ConvertChilds<List<BeneficiarioCartaoModel>>();

                return obj;
            });
        }

        /// <summary>
        /// The lookup runs for any id, but for ids of zero or less its result is dropped and an
        /// empty model is returned.
        /// </summary>
        public BeneficiarioBoletoModel GetBeneficiarioById(int beneficiarioBoletoId)
        {
            return Execute("GetBeneficiarioBoletoById", beneficiarioBoletoId, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();

                var obj = repBB.GetBeneficiarioBoletoById(beneficiarioBoletoId);

                return beneficiarioBoletoId > 0 ? obj.ConvertChilds<BeneficiarioBoletoModel>() : new BeneficiarioBoletoModel();
            });
        }

        /// <summary>
        /// Same pattern as the boleto lookup: the repository is queried first and an empty model
        /// replaces the result when the id is not positive.
        /// </summary>
        public BeneficiarioCartaoModel GetBeneficiarioCartaoById(int beneficiarioCartaoId)
        {
            return Execute("GetBeneficiarioCartaoById", beneficiarioCartaoId, unit =>
            {
                var repBB = unit.GetRepBeneficiarioCartao();

                var obj = repBB.GetById(beneficiarioCartaoId);

                return beneficiarioCartaoId > 0 ? obj.ConvertChilds<BeneficiarioCartaoModel>() : new BeneficiarioCartaoModel();
            });
        }

        /// <summary>
        /// Converts the model to an entity and leaves the update and the reply text to the boleto
        /// beneficiary repository.
        /// </summary>
        public string UpdateBeneficiarioBoleto(BeneficiarioBoletoModel model)
        {
            return Execute("UpdateBeneficiarioBoleto", model, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();
                var obj = model.ConvertChilds<BeneficiarioBoleto>();

                return repBB.UpdateBeneficiarioBoleto(obj);
            });
        }

        /// <summary>
        /// Converts the model to an entity and leaves the update and the reply text to the card
        /// beneficiary repository.
        /// </summary>
        public string UpdateBeneficiarioCartao(BeneficiarioCartaoModel model)
        {
            return Execute("UpdateBeneficiarioCartao", model, unit =>
            {
                var repBC = unit.GetRepBeneficiarioCartao();
                var obj = model.ConvertChilds<BeneficiarioCartao>();

                return repBC.UpdateBeneficiarioCartao(obj);
            });
        }

        /// <summary>
        /// Converts the model to an entity and lets the boleto beneficiary repository insert it and
        /// build the reply.
        /// </summary>
        public string AddBeneficiarioBoleto(BeneficiarioBoletoModel model)
        {
            return Execute("AddBeneficiarioBoleto", model, unit =>
            {
                var repBB = unit.GetRepBeneficiarioBoleto();
                var obj = model.ConvertChilds<BeneficiarioBoleto>();

                return repBB.AddBeneficiarioBoleto(obj);
            });
        }

        /// <summary>
        /// Converts the model to an entity and lets the card beneficiary repository insert it and
        /// build the reply.
        /// </summary>
        public string AddBeneficiarioCartao(BeneficiarioCartaoModel model)
        {
            return Execute("UpdateBeneficiarioCartao", model, unit =>
            {
                var repBC = unit.GetRepBeneficiarioCartao();
                var obj = model.ConvertChilds<BeneficiarioCartao>();

                return repBC.AddBeneficiarioCartao(obj);
            });
        }

        /// <summary>
        /// Lists boleto beneficiaries linked to a fee; for an id of zero or less an empty list is
        /// returned without querying.
        /// </summary>
        public List<BeneficiariosBoletoAnuidadeModel> GetBeneficiariosBoletoByAnuidadeId(int anuidadeId)
        {
            return Execute("GetBeneficiariosBoletoByAnuidadeId", anuidadeId, unit =>
            {
                var repBB = unit.GetRepBeneficiariosBoletoAnuidade();

                // ToList materializes the query before conversion, so mapping works on loaded
                // entities rather than on a deferred query.
                return anuidadeId > 0
                    ? repBB.GetListBeneficiariosBoletoByAnuidadeId(anuidadeId).ToList().ConvertChilds<List<BeneficiariosBoletoAnuidadeModel>>()
                    : new List<BeneficiariosBoletoAnuidadeModel>();
            });
        }

        /// <summary>
        /// The two ids are bundled into one anonymous object because Execute takes a single input
        /// argument alongside the operation name.
        /// </summary>
        public string AddBeneficiarioBoletoAnuidade(int anuidadeId, int beneficiarioBoletoId)
        {
            var model = new {anuidadeId, beneficiarioBoletoId};

            return Execute("AddBeneficiarioBoletoAnuidade", model, unit =>
            {
                var repBL = unit.GetRepBeneficiariosBoletoAnuidade();
                return repBL.AddBeneficiarioBoletoAnuidade(anuidadeId, beneficiarioBoletoId);
            });
        }

        /// <summary>
        /// Links a boleto beneficiary to an event; the third argument is fixed at 0 here, while the
        /// card variant passes 1.
        /// </summary>
        public string AddBeneficiarioBoletoEvento(int eventoId, int beneficiarioBoletoId)
        {
            var model = new {eventoId, beneficiarioBoletoId};

            return Execute("AddBeneficiarioBoletoEvento", model, unit =>
            {
                var repBL = unit.GetRepBeneficiariosBoletoEvento();
                return repBL.AddBeneficiarioBoletoEvento(eventoId, beneficiarioBoletoId, 0);
            });
        }

        /// <summary>
        /// Lists card beneficiaries linked to an event; for an event id of zero or less an empty
        /// list is returned without querying.
        /// </summary>
        public List<BeneficiariosCartaoEventoModel> GetBeneficiarioCartaoEventoByEventoId(int eventoId)
        {
            return Execute("GetBeneficiarioCartaoEventoByEventoId", eventoId, unit =>
            {
                var repBC = unit.GetRepBeneficiariosCartaoEvento();

                return eventoId > 0
                    ? repBC.GetBeneficiarioCartaoEventoByEventoId(eventoId).ToList().ConvertChilds<List<BeneficiariosCartaoEventoModel>>()
                    : new List<BeneficiariosCartaoEventoModel>();
            });
        }

        /// <summary>
        /// Lists card beneficiaries linked to a fee, following the same positive-id guard and
        /// materialization as the boleto version.
        /// </summary>
        public List<BeneficiariosCartaoAnuidadeModel> GetListBeneficiariosCartaoByAnuidadeId(int anuidadeId)
        {
            return Execute("GetListBeneficiariosCartaoByAnuidadeId", anuidadeId, unit =>
            {
                var repBC = unit.GetRepBeneficiariosCartaoAnuidade();

                return anuidadeId > 0
                    ? repBC.GetListBeneficiariosCartaoByAnuidadeId(anuidadeId).ToList().ConvertChilds<List<BeneficiariosCartaoAnuidadeModel>>()
                    : new List<BeneficiariosCartaoAnuidadeModel>();
            });
        }

        /// <summary>
        /// Links a card beneficiary to a fee through the repository, with both ids bundled as the
        /// Execute input.
        /// </summary>
        public string AddBeneficiarioCartaoAnuidade(int anuidadeId, int beneficiarioCartaoId)
        {
            var model = new {anuidadeId, beneficiarioCartaoId};

            return Execute("AddBeneficiarioCartaoAnuidade", model, unit =>
            {
                var repBC = unit.GetRepBeneficiariosCartaoAnuidade();
                return repBC.AddBeneficiarioCartaoAnuidade(anuidadeId, beneficiarioCartaoId);
            });
        }

        /// <summary>
        /// Returns every boleto beneficiary-to-fee link, materialized and then mapped to models.
        /// </summary>
        public List<BeneficiariosBoletoAnuidadeModel> GetAllBeneficiarioBoletoAnuidade()
        {
            return Execute("GetAllBeneficiarioBoletoAnuidade", null, unit => unit.GetRepBeneficiariosBoletoAnuidade().GetAll().ToList().ConvertChilds<List<BeneficiariosBoletoAnuidadeModel>>());
        }

        /// <summary>
        /// Returns every card beneficiary-to-fee link, materialized and then mapped to models.
        /// </summary>
        public List<BeneficiariosCartaoAnuidadeModel> GetAllBeneficiarioCartaoAnuidade()
        {
            return Execute("GetAllBeneficiarioCartaoAnuidade", null, unit => unit.GetRepBeneficiariosCartaoAnuidade().GetAll().ToList().ConvertChilds<List<BeneficiariosCartaoAnuidadeModel>>());
        }

        /// <summary>
        /// Links a card beneficiary to an event; the third argument is fixed at 1 here, while the
        /// boleto variant passes 0.
        /// </summary>
        public string AddBeneficiarioCartaoEvento(int eventoId, int beneficiarioCartaoId)
        {
            var model = new {eventoId, beneficiarioCartaoId};

            return Execute("AddBeneficiarioCartaoEvento", model, unit =>
            {
                var repBC = unit.GetRepBeneficiariosCartaoEvento();
                return repBC.AddBeneficiarioCartaoEvento(eventoId, beneficiarioCartaoId, 1);
            });
        }

        /// <summary>
        /// Finds a card beneficiary by affiliation number; the lookup always runs, but a number of
        /// zero or less yields an empty model.
        /// </summary>
        public BeneficiarioCartaoModel GetBeneficiarioCartaoByNumeroAfiliacao(int numeroAfiliacao)
        {
            return Execute("GetBeneficiarioCartaoByNumeroAfiliacao", numeroAfiliacao, unit =>
            {
                var repBC = unit.GetRepBeneficiarioCartao();

                var obj = repBC.GetBeneficiarioCartaoByNumeroAfiliacao(numeroAfiliacao);

                return numeroAfiliacao > 0 ? obj.ConvertChilds<BeneficiarioCartaoModel>() : new BeneficiarioCartaoModel();
            });
        }

        #endregion

        #region Anuidade Categoria Prazo

        /// <summary>
        /// Loads one category deadline row; for ids of zero or less the fetched result is discarded
        /// and an empty model is returned.
        /// </summary>
        public AnuidadeCategoriaPrazoModel GetAnuidadeCategoriaPrazoById(int id)
        {
            return Execute("GetAnuidadeCategoriaPrazoById", id, unit =>
            {
                var rep = unit.GetRepAnuidadeCategoriaPrazo();

                var obj = rep.GetAnuidadeCategoriaPrazoById(id);

                return id > 0 ? obj.ConvertChilds<AnuidadeCategoriaPrazoModel>() : new AnuidadeCategoriaPrazoModel();
            });
        }

        /// <summary>
        /// Pages the category deadline rows of one fee; the filter value is the fee id.
        /// </summary>
        public ListModel<AnuidadeCategoriaPrazoModel> GetAllAnuidadeCategoriaPrazoByFilter(
                ListModelWithFilter<int> model)
        {
            return Execute("GetAllAnuidadeCategoriaPrazoByFilter", model, unit =>
            {
                var repAP = unit.GetRepAnuidadeCategoriaPrazo();

                // Rows are ordered by category name, then by Prazo from highest to lowest, before
                // UDataTable pages them in blocks of 25.
                var listAPCM = new UDataTable<AnuidadeCategoriaPrazo, AnuidadeCategoriaPrazoModel>(
                        repAP.GetListAnuidadeCategoriaPrazoByAnuidadeId(model.Filtro)
                             .OrderBy(x => x.CategoriaAssociadoNome)
                             .ThenByDescending(x => x.Prazo), 25);

                // The sort column is cleared before GetResultModel runs, so no client-supplied
                // column is passed on and the order set above is what reaches the result.
                model.SortCol = "";
                var obj = listAPCM.GetResultModel(model, unit, false);
                return obj;
            });
        }

        #endregion
    }
}
