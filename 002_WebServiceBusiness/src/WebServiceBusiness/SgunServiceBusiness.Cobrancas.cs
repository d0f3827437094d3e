/*
 * Handles billing (cobrança) operations for the web-service business layer. Each public method
 * passes an operation name, its argument and a delegate to Execute, and the delegate works through
 * the UnitOfWork it receives by taking repositories or domain objects from it. ConvertChilds turns
 * service models into entities before they reach the domain, and turns entities back into models
 * on the way out. Most write operations report their outcome as a string; in the credit methods
 * null means success and any text is a message for the user. The search methods enrich a charge
 * with its nearest upcoming deadline and card-installment data, taken from its linked event
 * registration or annual fee.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using Business;
using Business.Financeiro;
using Business.Financeiro.ServicosBoleto;
using Business.Utils;
using Data.Entities;
using Data.Entities.Financeiro;
using SgunModels.Models;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Returns the user's association records. For the first record with no DataFim that has a
        /// non-empty document path, the path is prefixed with the UrlPath app setting, so a stored
        /// "docs/a.pdf" becomes UrlPath followed by "docs/a.pdf". Records with an end date, and
        /// empty paths, are returned as stored.
        /// </summary>
        public List<RelUsuarioAssociadoModel> GetAssociadosByUsuario(int model)
        {
            return Execute("GetAssociadosByUsuario", model, delegate(UnitOfWork unit)
            {
                var list = unit.GetRepRelAssociados().GetListByUsuario(model);
                if (list.Count > 0)
                {
                    if (list.FirstOrDefault(x => x.DataFim == null) != null)
                    {
                        if (!string.IsNullOrEmpty(list.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio))
                        {
                            list.First(x => x.DataFim == null).PathDocumentoComprobatorio = ConfigurationManager.AppSettings["UrlPath"] + list.First(x => x.DataFim == null).PathDocumentoComprobatorio;
                        }
                    }
                }
                return list.ConvertChilds<List<RelUsuarioAssociadoModel>>();
            });
        }
 
        /// <summary>
        /// Returns the user's non-associate relationship records, converted to models with no
        /// further processing.
        /// </summary>
        public List<RelNaoAssociadoModel> GetNaoAssociadosByUsuario(int model)
        {
            return Execute("GetNaoAssociadosByUsuario", model, unit => unit.GetRepRelNaoAssociados().GetListByUsuario(model).ConvertChilds<List<RelNaoAssociadoModel>>());
        }
        
        /// <summary>
        /// Converts the filter model to the repository's CobrancaFiltro and materializes the
        /// matching charges with ToList before converting them to models.
        /// </summary>
        public List<CobrancaModel> GetListCobrancaByFilter(CobrancaFiltroModel filtroModel)
        {
            return Execute("GetListCobrancaByFilter", filtroModel, delegate(UnitOfWork unit)
            {
                var filtro = filtroModel.ConvertChilds<CobrancaFiltro>();
                return unit.GetRepCobranca().GetCobrancaByFilter(filtro).ToList().ConvertChilds<List<CobrancaModel>>();
            });
        }
        /// <summary>
        /// Overload for the advanced search. It runs the same repository filter query and maps the
        /// results to CobrancaListaModel.
        /// </summary>
        public List<CobrancaListaModel> GetListCobrancaByFilter(BuscaAvancadaCobrancaFiltroModel filtroModel)
        {
            return Execute("GetListCobrancaByFilter", filtroModel, (UnitOfWork unit) =>
                unit.GetRepCobranca().GetCobrancaByFilter(filtroModel.ConvertChilds<CobrancaFiltro>())
                    .ConvertChilds<List<CobrancaListaModel>>());
        }

        /// <summary>
        /// Follows the same convert-filter, query and convert-back pattern as the charge search,
        /// applied to transaction logs.
        /// </summary>
        public List<LogTransacaoModel> GetListLogTransacaoByFilter(LogTransacaoModelFiltro model)
        {
            return Execute("GetListLogTransacaoByFilter", model, delegate(UnitOfWork unit)
            {
                var filtro = model.ConvertChilds<LogTransacaoFiltro>();
                return unit.GetRepLogTransacao().GetLogTransacaoByFilter(filtro).ToList().ConvertChilds<List<LogTransacaoModel>>();
            });
        }
        public string SaveCobranca(CobrancaModel model)
        {
            return Execute("SaveCobranca", model, delegate (UnitOfWork unit)
            {
            
                string retorno = null;

                #region Cobranca
                var entity = model.ConvertChilds<Cobranca>();

                // The entity is passed by ref so the domain can alter it. Only the returned string
                // reaches the caller.
                retorno = unit.GetCobrancaDomain().AddCobranca(ref entity);
                #endregion
                
                return retorno;
            });
        }
        /// <summary>
        /// Creates a charge with its boleto and card configuration and hands the saved charge back
        /// through the ref parameter. All conversions happen before Execute, so that cob, filled in
        /// by SaveNewCobranca through ref, can be converted back afterwards. Reassigning model
        /// replaces the caller's object with one built from the saved entity.
        /// </summary>
        public RetornoProcessoDePagamentoModel SaveCobranca(ref CobrancaNovaModel model)
        {
            var novaCobranca = model;
            var cob = novaCobranca.ConvertChilds<Cobranca>();
            var cedenteBoleto = novaCobranca.CedenteBoleto.ConvertChilds<CedenteBoleto>();
            var cedenteCartao = novaCobranca.CedenteCartao.ConvertChilds<CedenteCartao>();
            // When no card data is sent, the string "0" is passed as the security code.
            var codSeguranca = model.CedenteCartao != null ? model.CedenteCartao.CodigoSeguranca : "0";

            var retorno = Execute<RetornoProcessoDePagamentoModel>("SaveCobranca", model, delegate (UnitOfWork unit)
            {
                return unit.GetCobrancaDomain().SaveNewCobranca(novaCobranca.UsuarioId, ref cob, novaCobranca.BeneficiarioBoletoId, false, cedenteBoleto, novaCobranca.BeneficiarioCartaoId, cedenteCartao, codSeguranca).ConvertChilds<RetornoProcessoDePagamentoModel>();
            });

            model = cob.ConvertChilds<CobrancaNovaModel>();

            return retorno;
        }

        /*
        public CobrancaManualEletronico SaveCobrancaManualEletronico(CobrancaManualEletronico model)
        {
            var retorno = Execute<URetornoProcessoDePagamento>("SaveCobrancaManualEletronico", model, delegate (UnitOfWork unit)
            {
                var gateway = unit.GetCobrancaDomain()
                    .SaveCobrancaManualEletronico(model);

                gateway.Processar();

                return gateway.ToReturn;
            });

            model.RetornoPagamento = retorno.ConvertChilds<RetornoProcessoDePagamentoModel>();

            return model;
        }
        */

        public bool UpdateCobrancaManualEletronico(CobrancaManualEletronico model)
        {
            // Updates the gross and net values of an existing charge and, when the charge has a
            // boleto, the due date on the boleto's CedenteBoleto. Returns true after SaveChanges,
            // or false if any step throws, because the catch handles every exception.
            return Execute("UpdateCobrancaManualEletronico", model, delegate(UnitOfWork unit)
            {
                try
                {
                    var repCob = unit.GetRepCobranca();
                    var repBoleto = unit.GetRepBoleto();

                    var cob = repCob.GetCobrancaById(model.Id);
                    cob.ValorBruto = model.ValorBruto;
                    cob.ValorLiquido = model.ValorLiquido;

                    var boleto = repBoleto.GetBoletoByCobrancaId(cob.Id);
                    if (boleto != null)
                        boleto.CedenteBoleto.DataVencimento = model.DataVencimento;

                    repCob.SaveChanges();

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Generates the payer's boleto for a charge. PagSeguro beneficiaries go through the
        /// Pagseguro gateway with the beneficiary's sandbox flag and the request hash. All others
        /// go through Itau, which first creates or edits the payer from ResponsavelId. On either
        /// path, UMessage.SendErrors is returned when Processar returns false or UError holds
        /// errors; otherwise SendSuccess returns the gateway's result.
        /// </summary>
        public string GetBoletoResponsavelManualEletronico(BoletoManualSgun model)
        {
            #region Pagseguro
            return Execute("GetBoletoResponsavelManualEletronico", model, delegate(UnitOfWork unit)
            {
                var domain = unit.GetCobrancaDomain();
                var boleto = unit.GetRepBoleto().GetBoletoByCobrancaId(model.CobrancaSGunId);
                // No boleto record exists for the charge, so the message is queued in UError and
                // returned through SendErrors.
                if (boleto == null)
                {
                    UError.AddMessage("Boleto não encontrado. Verifique se não foi utilizada outra forma de pagamento.");
                    return UMessage.SendErrors();
                }

                var isSandbox = boleto.BeneficiarioBoleto.IsSandbox;
                PagamentoBoleto pagamento = null;
                if (boleto.BeneficiarioBoleto.IsPagSeguro)
                {
                    pagamento = new GerenciadorFinanceiro(unit).ComBoleto<Pagseguro>(boleto, isSandbox, model.Hash);
                    if (!pagamento.Processar() || UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }
                    return UMessage.SendSuccess(pagamento.RetornoPagamentoPagSeguro);
                }
                
                pagamento = new GerenciadorFinanceiro(unit).ComBoleto<Itau>(boleto);
                pagamento.CreateOrEditResponsavel(model.ResponsavelId);
                if (!pagamento.Processar() || UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }
                return UMessage.SendSuccess(pagamento.RetornoPagamento);
            });
            #endregion
        }

        public List<CobrancaModel> GetCobrancasManualEletronicoForUpdate()
        {
            // Passes null as Execute's argument because this call takes none.
            return Execute("GetCobrancasManualEletronicoForUpdate", null, unit => unit.GetCobrancaDomain()
                .GetCobrancasManualEletronicoForUpdate().ToList().ConvertChilds<List<CobrancaModel>>());
        }

        /// <summary>
        /// Converts the model to an entity and returns the domain's message.
        /// </summary>
        public string UpdateCobranca(CobrancaModel model)
        {
            return Execute("UpdateCobranca", model, delegate(UnitOfWork unit)
            {
                var entity = model.ConvertChilds<Cobranca>();
                return unit.GetCobrancaDomain().UpdateCobranca(entity);
            });
        }

        /// <summary>
        /// The cancellation model goes to the domain without conversion.
        /// </summary>
        public string CancelaCobranca(CancelaCobrancaModel model)
        {
            return Execute("CancelaCobranca", model, (unit) => unit.GetCobrancaDomain().CancelaCobranca(model));
        }

        /// <summary>
        /// Loads charge details only when the charge matches the login of UserId. CreditoDisponivel
        /// is set when the user holds a positive credit balance of the matching type: Anuidade when
        /// the description contains "anuidade" in any letter case (e.g. "Anuidade Sócio"),
        /// otherwise Evento. When the repository returns null, that null is returned unchanged.
        /// </summary>
        public CobrancaUsuarioModel GetDadosCobrancaById(CobrancaUsuarioModel model)
        {
            return Execute("GetDadosCobrancaById", model, delegate(UnitOfWork unit)
            {
                var repCob = unit.GetRepCobranca();
                var repCredito = unit.GetRepUsuarioCredito();
                var login = unit.GetRepUsuario().GetLoginUsuarioById(model.UserId);

                var cob = repCob.GetDadosCobrancaByIdAndLoginUsuario(model.CobrancaId, login);
                if (cob != null)
                {
                    var tipoCredito = cob.Descricao.ToLower().Contains("anuidade") ? TipoCredito.Anuidade : TipoCredito.Evento;
                    var val = repCredito.GetValorCreditoByUserIdAndTipoCredito(model.UserId, tipoCredito);
                    cob.CreditoDisponivel = val > 0;
                }
                return cob;
            });
        }
        
        /// <summary>
        /// Settles part or all of a charge from the user's stored credit. Returns an error text
        /// when the charge is missing or belongs to another login, or when Valor exceeds the
        /// balance of the matching credit type. Otherwise it returns null after calling
        /// UpdateCreditos with the amount, type, charge id and a note naming the logged user.
        /// </summary>
        public string BaixaManualDeCredito(CreditoBaixaManual model)
        {
            return Execute("BaixaManualDeCredito", model, delegate(UnitOfWork unit)
            {
                var repCob = unit.GetRepCobranca();
                var repCredito = unit.GetRepUsuarioCredito();
                var repUser = unit.GetRepUsuario();
                
                var cobranca = repCob.GetCobrancaById(model.CobrancaId);
                var login = repUser.GetLoginUsuarioById(model.UserId);
                if (cobranca == null || cobranca.UsuarioCobranca.LoginUsuario != login)
                {
                    return "Cobrança Inválida";
                }

                // Uses the same rule as GetDadosCobrancaById: a description containing "anuidade"
                // in any letter case selects Anuidade, anything else Evento.
                var tipoCredito = cobranca.DescricaoCobranca.ToLower().Contains("anuidade") ? TipoCredito.Anuidade : TipoCredito.Evento;

                var valorCreditoUsuario = repCredito.GetValorCreditoByUserIdAndTipoCredito(model.UserId, tipoCredito);
                
                // An amount equal to the balance passes. With 50 in credit, Valor 50 is accepted
                // and 60 is rejected. The message formats the balance with the current culture's
                // currency format.
                if (model.Valor > valorCreditoUsuario)
                {
                    return "Valor inválido. \n Usuário possui R$ " + valorCreditoUsuario.ToString("c") + " em Crédito para este tipo de cobrança.";
                }

                unit.GetUsuarioDomain().UpdateCreditos(cobranca.UsuarioCobranca.LoginUsuario, model.Valor, tipoCredito, cobranca.Id, "Baixa Manual de Crédito por " + model.UserLoggedName);
                return null;
            });
        }

        /// <summary>
        /// Clears both credit types of a user by passing each positive balance in full to
        /// UpdateCreditos, with no charge id. Returns a message when both balances are already
        /// zero, and null otherwise.
        /// </summary>
        public string ZerarCreditos(ZerarCreditosModel model)
        {
            return Execute("ZerarCreditos", model, delegate(UnitOfWork unit)
            {
                var repCredito = unit.GetRepUsuarioCredito();
                var login = unit.GetRepUsuario().GetLoginUsuarioById(model.UserId);

                var anuidade = repCredito.GetValorCreditoByUserIdAndTipoCredito(model.UserId, TipoCredito.Anuidade);
                var evento = repCredito.GetValorCreditoByUserIdAndTipoCredito(model.UserId, TipoCredito.Evento);

                if (anuidade == 0 && evento == 0)
                {
                    return "Os Créditos para esse usuário já estão Zerados.";
                }

                // A balance of zero or below is not passed to UpdateCreditos.
                if (anuidade > 0)
                {
                    anuidade = unit.GetUsuarioDomain().UpdateCreditos(login, anuidade, TipoCredito.Anuidade, null, "Crédito Zerado por " + model.UserLoggedName);
                }

                if (evento > 0)
                {
                    evento = unit.GetUsuarioDomain().UpdateCreditos(login, evento, TipoCredito.Evento, null, "Crédito Zerado por " + model.UserLoggedName);
                }
                return null;
            });
        }

        /// <summary>
        /// Deletes one charge through the domain, given as a string.
        /// </summary>
        public string RemoveCobranca(string model)
        {
            return Execute("RemoveCobranca", model, (unit) => unit.GetCobrancaDomain().DeleteCobranca(model));
        }

        /// <summary>
        /// Overload that takes a list of charge ids.
        /// </summary>
        public string RemoveListCobranca(int[] model)
        {
            return Execute("RemoveListCobranca", model, (unit) => unit.GetCobrancaDomain().DeleteCobranca(model));
        }

        #region Search
        /// <summary>
        /// Builds the charge model for display. An id of zero or below returns a new model with
        /// Parcelas set to 1. Otherwise the charge is loaded and its TokenCobranca is used to find
        /// a linked event registration and a linked annual fee. Each link found adds its current
        /// price deadline and card-installment information.
        /// </summary>
        public CobrancaModel GetCobranca(int cobrancaId)
        {
            return Execute("GetCobranca", cobrancaId, delegate(UnitOfWork unit)
            {
                var repCob = unit.GetRepCobranca();
                var cobranca = new CobrancaModel { Parcelas = 1 };

                if (cobrancaId > 0)
                {
                    cobranca = repCob.GetCobrancaById(cobrancaId).ConvertChilds<CobrancaModel>();
                    var evento = unit.GetRepInscricao().GetInscricaoByTokenCobranca(cobranca.TokenCobranca);
                    if (evento != null)
                    {
                        unit.GetEventoDomain();

                        // Keeps only deadlines for the registration's association type and
                        // category, then picks the nearest one on or after today. With deadlines
                        // five days ago, in three days and in ten days, the one in three days is
                        // used. If all deadlines are past, nothing is set.
                        var categoriaPrazo =
                            evento.Evento.CategoriaPrazoEvento.Where(
                                (x) => (x.TipoAssociacao == evento.TipoAssociacao && x.Categoria == evento.CategoriaAssociado))
                                .OrderBy(x => x.Prazo);
                        var today = DateTime.Today;
                        var close =
                            categoriaPrazo
                                .OrderBy(x => x.Prazo).FirstOrDefault(x => x.Prazo >= today);
                        if (close != null)
                        {
                            cobranca.EventoCategoriaPrazo = close.ConvertChilds<EventoCategoriaPrazoModel>();
                        }

                        // Installments come from the first card beneficiary of the event.
                        if (evento.Evento != null && evento.Evento.BeneficiariosCartaoEvento != null && evento.Evento.BeneficiariosCartaoEvento.Count() > 0)
                        {
                            cobranca.HasBeneficiariosCartaoEvento = true;
                            cobranca.Parcelas = evento.Evento.BeneficiariosCartaoEvento.First().Parcelas;
                        }
                    }

                    // Annual-fee deadlines are matched on the user's category only, using the same
                    // nearest-upcoming rule as the event branch.
                    var anuidade = unit.GetRepAnuidadeGerada().GetAnuidadeGeradaByTokenCobranca(cobranca.TokenCobranca);
                    if (anuidade != null)
                    {
                        var categoriaPrazo =
                            anuidade.Anuidade.AnuidadeCategoriaPrazos.Where(
                                (x) => x.CategoriaAssociado == anuidade.Usuario.Categoria)
                                .OrderBy(x => x.Prazo);

                        var today = DateTime.Today;
                        var close =
                            categoriaPrazo
                                .OrderBy(x => x.Prazo).FirstOrDefault(x => x.Prazo >= today);
                        if (close != null)
                        {
                            cobranca.AnuidadeCategoriaPrazo = close.ConvertChilds<AnuidadeCategoriaPrazoModel>();
                        }

                        // Sets the same HasBeneficiariosCartaoEvento flag as the event branch
                        // whenever the collection is non-null; Parcelas is not changed here.
                        if (anuidade.Anuidade.BeneficiariosCartaoAnuidade != null)
                        {
                            cobranca.HasBeneficiariosCartaoEvento = true;
                        }
                    }
                }

                return cobranca;
            });
        }

        /// <summary>
        /// Gathers a charge with its boleto and active card settings for editing. The boleto and
        /// card parts are copied only when found; otherwise their fields keep their defaults.
        /// </summary>
        public CobrancaUpdateModel GetCobrancaUpdate(int cobrancaId)
        {
            return Execute("GetCobrancaUpdate", cobrancaId, delegate(UnitOfWork unit)
            {
                var retorno = new CobrancaUpdateModel();
                var repCob = unit.GetRepCobranca();
                var repBoleto = unit.GetRepBoleto();
                var repCartao = unit.GetRepCartao();

                retorno.Cobranca = repCob.GetCobrancaById(cobrancaId).ConvertChilds<CobrancaModel>();

                var boleto = repBoleto.GetBoletoByCobrancaId(cobrancaId).ConvertChilds<BoletoModel>();
                if (boleto != null)
                {
                    retorno.CedenteBoleto = boleto.CedenteBoleto;
                    retorno.BeneficiarioBoletoId = boleto.BeneficiarioBoletoId;
                }

                // Takes only an active card record belonging to this charge.
                var cartao = repCartao.First(x => x.Cobranca.Id == cobrancaId && x.Ativo).ConvertChilds<CartaoModel>();
                if (cartao != null)
                {
                    retorno.CedenteCartao = cartao.CedenteCartao;
                    retorno.BeneficiarioCartaoId = cartao.BeneficiarioCartaoId;
                }

                return retorno;
            });
        }

        public CobrancaModel GetCobrancaByTokenCobranca(string model)
        {
            return Execute("GetCobrancaByTokenCobranca", model, (unit) => unit.GetRepCobranca().GetCobrancaByTokenCobranca(model).ConvertChilds<CobrancaModel>());
        }

        /// <summary>
        /// Reports whether any charge carries the given token.
        /// </summary>
        public bool HasCobrancaByToken(string token)
        {
            return Execute("HasCobrancaByToken", token, unit => unit.GetRepCobranca().HasCobrancaByTokenCobranca(token));
        }
        #endregion

        #region getAll
        /// <summary>
        /// UDataTable selects the requested page from all charges. Those charges are then reloaded
        /// as entities and converted again, so the page's items are replaced by full conversions of
        /// the same records.
        /// </summary>
        public ListModel<CobrancaModel> GetAllCobranca(ListModel model)
        {
            return Execute("GetAllCobranca", model, delegate(UnitOfWork unit)
            {
                var repCob = unit.GetRepCobranca();
                var query = new UDataTable<Cobranca, CobrancaModel>(repCob.GetAll(), 25);

                var result = query.GetResultModel(model, unit, false);

                var ids = result.List.Select(x => x.Id).ToList();
                // The dictionary keeps the page order. If ids [7, 3, 9] come back from the
                // database in any order, looking each id up rebuilds the list as 7, 3, 9.
                var porId = repCob.Where(x => ids.Contains(x.Id)).ToDictionary(x => x.Id);
                var cobrancas = ids.Select(id => porId[id].ConvertChilds<CobrancaModel>()).ToList();

                result.List.Clear();
                result.List.AddRange(cobrancas);

                return result;
            });
        }
        
        /// <summary>
        /// Uses the advanced-search query as the UDataTable source, so paging runs over the
        /// filtered charges only.
        /// </summary>
        public ListModel<CobrancaListaModel> GetAllCobrancaByFilter(ListModelWithFilter<BuscaAvancadaCobrancaFiltroModel> model)
        {
            return Execute("GetAllCobrancaByFilter", model, (UnitOfWork unit) =>
            {
                var domain = unit.GetCobrancaDomain();
                var query = new UDataTable<Cobranca, CobrancaListaModel>(unit.GetRepCobranca().GetCobrancaByFilter(model.Filter.ConvertChilds<CobrancaFiltro>()), 25);
                return query.GetResultModel(model, unit);
            });
        }

        public ListModel<TrabalhoModel> GetAllTrabalhosByEvento(ListModelWithFilter<int> model)
        {
            return Execute<ListModel<TrabalhoModel>>("GetAllTrabalhosByEvento", null, (unit) =>
            {
                return null;
            });
        }
        #endregion
    }
}
