/*
 * Exposes user operations for the APC client and the SGE check as web-service methods on a partial
 * service class. Most methods pass an operation name, the input and a lambda to Execute; the
 * lambda gets a UnitOfWork, calls repositories or domain objects, and returns a
 * UMessage.SendSuccess string or null. GetUsuarioDadosMinimosByInscricaoId opens its own
 * UnitOfWork instead and reports failures as an HTTP 500 on the WCF response. GetUsuarioSGEByCpf
 * gathers problems in the shared UError list and returns UMessage.SendErrors when any were added;
 * otherwise it returns the success payload.
 */
using Business;
using Business.Domain;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SgunModels.Models;
using System;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel.Web;
using System.Web;
using Uol.PagSeguro;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Service;
using Newtonsoft.Json.Bson;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using BoletoNet;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public UsuarioDadosMinimosModel GetUsuarioDadosMinimosByInscricaoId(int inscricaoId)
        {
            // Empties the UError message list before any lookup runs, so this call starts without
            // earlier messages.
            UError.ClearMessages();
            try
            {
                using (UnitOfWork unit = new UnitOfWork())
                {
                    var dom = unit.GetUsuarioDomain();
                    var ret = new UsuarioDadosMinimosModel();
                    // Loads only the inscription's charge token and event-user id. An unknown id
                    // yields null and the method returns the empty model.
                    var inscricao = unit.GetRepInscricao().Where(x => x.Id == inscricaoId).Select(x => new
                    {
                        x.TokenCobranca,
                        x.UsuarioEventoId
                    }).FirstOrDefault();

                    if (inscricao != null)
                    {
                        // Matches the token case-insensitively and only against confirmed charges.
                        // A null inscription token is compared as "", so an inscription without a
                        // token matches only a charge whose token lowercases to "".
                        if (unit.GetRepCobranca().Any(a => a.TokenCobranca.ToLower() == (inscricao.TokenCobranca ?? "").ToLower() && a.StatusCobranca == StatusCobranca.Confirmada))
                        {
                            // The user is reached in two hops, from the event user's login to the
                            // Usuario row with that login.
                            var login = unit.GetRepUsuarioEvento().Where(a => a.Id == inscricao.UsuarioEventoId).Select(a => a.LoginUsuario).FirstOrDefault();

                            // Associado and NaoAssociado each take the relation with no DataFim,
                            // which is the user's open, current category.
                            var y = unit.GetRepUsuario().Where(a => a.Login == login).Select(a => new
                            {
                                a.Id,
                                a.Guid,
                                a.Nome,
                                a.NomeCracha,
                                a.PathFoto,
                                Associado = a.RelUsuarioAssociado.Where(i => i.DataFim == null).Select(i => i.Associado).FirstOrDefault(),
                                NaoAssociado = a.RelUsuarioNaoAssociado.Where(i => i.DataFim == null).Select(i => i.NaoAssociado).FirstOrDefault()
                            }).FirstOrDefault();

                            // The category fields come from Associado when one exists and
                            // otherwise from NaoAssociado. For example, no Associado and a
                            // NaoAssociado with Id 5 gives IsAssociado false and CategoriaId 5.
                            return new UsuarioDadosMinimosModel()
                            {
                                Id = y.Id,
                                Guid = y.Guid.ToString(),
                                Nome = y.Nome,
                                NomeCracha = y.NomeCracha,
                                PathFoto = y.PathFoto,
                                IsAssociado = y.Associado != null,
                                CategoriaId = y.Associado != null ? y.Associado.Id : y.NaoAssociado.Id,
                                CategoriaNome = y.Associado != null ? y.Associado.Tipo : y.NaoAssociado.Tipo
                            };
                        }
                    }

                    // An empty model, not null, means the inscription was not found or has no
                    // confirmed charge. Null is returned only after an exception.
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Reports the failure on the current WCF outgoing response: status 500, with the
                // exception message as the status description.
                OutgoingWebResponseContext ctx = WebOperationContext.Current.OutgoingResponse;

                ctx.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                ctx.StatusDescription = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Método para realizar o login do usuário no APC
        /// </summary>
        /// <param name="model">Modelo de LoginModel possuindo usuário e senha criptografado</param>
        /// <returns></returns>
        public string LoginAPC(LoginModel model)
        {
            return Execute("LoginAPC", model, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();
                var repInscricao = unit.GetRepInscricao();

                // First tries the password exactly as received. If no user matches, model.Password
                // is replaced with the output of Decode using "Keyword", and the lookup below runs
                // again, so GetUsuario may run twice.
                if (repUsuario.GetUsuario(model.UserName, model.Password, "") == null)
                {
                    model.Password = Decode(model.Password, "Keyword");
                }

                var user = repUsuario.GetUsuario(model.UserName, model.Password, "");

                // CriaUsuarioMobile runs before PreparaUsuarioApc builds the returned payload, the
                // same order SaveDeviceData uses before it stores device data.
                if (user != null)
                {
                    var domain = unit.GetUsuarioDomain();
                    domain.CriaUsuarioMobile(user);
                    return UMessage.SendSuccess(domain.PreparaUsuarioApc(user));
                }

                // Null means neither the received password nor the decoded one matched.
                return null;
            });
        }

        /// <summary>
        /// Método para buscar as informações do usuário, quando não souber username e password, por exemplo: após a inscrição
        /// </summary>
        /// <param name="model">Id do usuário</param>
        /// <returns></returns>
        public string GetUsuarioForApcById(int model)
        {
            return Execute("GetUsuarioForApcById", model, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();
                var repInscricao = unit.GetRepInscricao();

                // Looks the user up by id alone, for callers that have no credentials. An unknown
                // id returns null.
                var user = repUsuario.GetUsuarioById(model);

                if (user != null)
                {
                    return UMessage.SendSuccess(unit.GetUsuarioDomain().PreparaUsuarioApc(user));
                }

                return null;
            });
        }

        public string GetUsuarioInformacoesPublicas(int model)
        {
            return Execute("GetUsuarioInformacoesPublicas", model, (unit) =>
            {
                // Returns whatever the repository's public-information query yields, wrapped as
                // success. Null when nothing is found.
                var user = unit.GetRepUsuario().GetUsuarioInformacoesPublicas(model);

                if (user != null)
                {
                    return UMessage.SendSuccess(user);
                }

                return null;
            });
        }

        public string UpdatePermissaoCalendario(UsuarioMobileModel model)
        {
            return Execute("UpdatePermissaoCalendario", model, (unit) =>
            {
                // Passes the user id, the calendar permission and the class-notification flag
                // straight to the domain method.
                unit.GetUsuarioDomain().UpdatePermissaoCalendario(model.UsuarioId, model.PermitirCalendario, model.NotificacaoAula);

                return UMessage.SendSuccess("Permissão do Calendário Atualizada.");
            });
        }

        public string SaveDeviceData(UsuarioMobileModel model)
        {
            return Execute("SaveDeviceData", model, (unit) =>
            {
                var user = unit.GetRepUsuario().GetUsuarioById(model.UsuarioId);
                var domain = unit.GetUsuarioDomain();

                // Runs CriaUsuarioMobile for the user before saving the device token and OS.
                domain.CriaUsuarioMobile(user);
                // SistemaOperacional arrives as a number and is cast to DeviceOperatingSystem, so
                // it must hold one of that enum's values.
                domain.SaveDeviceData(model.UsuarioId, model.DeviceToken, (DeviceOperatingSystem)model.SistemaOperacional);

                return UMessage.SendSuccess("Dados do celular salvos com sucesso.");
            });
        }

        public string SendPushNotification(SendPushNotificationModel model)
        {
            return Execute("SendPushNotification", model, (unit) =>
            {
                // Finds the mobile record by the SGUn user Guid. Its OS and device token decide
                // where UMobile sends the push; the message text, buttons, icon, badge and sound
                // come from the request.
                var user = unit.GetUsuarioDomain().GetUsuarioMobileByUsuarioSgunGuid(model.UsuarioSgunGuid);
                UMobile.SendPushNotification(user.SistemaOperacional, user.DeviceToken, model.Text, model.Action, model.Titulo, model.Botoes, model.Icon, model.Badge, model.Sound);

                return UMessage.SendSuccess("Notificação enviada com sucesso.");
            });
        }

        public string UpdateUsuarioGeral(ApcUsuarioModel model)
        {
            return Execute("UpdateUsuarioGeral", model, (unit) =>
            {
                // The domain applies the general profile fields of the APC model.
                unit.GetUsuarioDomain().UpdateGeral(model);

                return UMessage.SendSuccess();
            });
        }

        public string UpdateUsuarioSocial(ApcUsuarioModel model)
        {
            return Execute("UpdateUsuarioSocial", model, (unit) =>
            {
                // The domain applies the social fields of the same model type.
                unit.GetUsuarioDomain().UpdateSocial(model);

                return UMessage.SendSuccess();
            });
        }

        public string GetTableCategoriasExcel(string localPath, string hostPath)
        {
            // Execute gets null as its input here. Each export writes a spreadsheet using the
            // local and host paths and returns a path, and the three paths come back under
            // Impedidos, Categorias and Anuidades.
            return Execute("GetTableCategoriasExcel", null, (unit) =>
            {
                var evtDom = unit.GetEventoDomain();
                var aniDom = unit.GetAnuidadeDomain();

                var pathImpedidos = evtDom.ExportCategoriasEventoExcel(localPath, hostPath);
                var pathTodasCategoria = evtDom.ExportTodasCategoriasExcel(localPath, hostPath);
                var pathAnuidCategoria = aniDom.ExportAnuidadesCategoriasExcel(localPath, hostPath);

                return UMessage.SendSuccess(new
                {
                    Impedidos = pathImpedidos,
                    Categorias = pathTodasCategoria,
                    Anuidades = pathAnuidCategoria
                });
            });
        }

        /// <summary>
        /// Método para retornar o usuário do SGUn de acordo com o CPF
        /// </summary>
        /// <param name="model">CPF do usuário</param>
        /// <returns></returns>
        public string GetUsuarioSGEByCpf(string model)
        {
            return Execute("GetUsuarioSGEByCpf", model, (unit) =>
            {
                string retorno = "";

                var repInscricao = unit.GetRepInscricao();
                var repCobrança = unit.GetRepCobranca();
                var repEvento = unit.GetRepEvento();
                var repAnuidade = unit.GetRepAnuidade();

                // The CPF is used as the login id. Cobranca and anuidade data are loaded in the
                // same query and are read by the checks below.
                var usuario = unit.GetRepUsuario().GetUsuarioByLoginIdWithIncludesCobrancaAnuidade(model);

                if (usuario == null)
                {
                    UError.AddMessage("Usuário não encontrado no SGUn.");
                }
                else
                {
                    // Current categories are the relations without DataFim. A user with neither
                    // gets the error below.
                    var usuAssoc = usuario.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null);
                    var usuNaoAssoc = usuario.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null);

                    /* p/ todos */
                    if (usuAssoc == null && usuNaoAssoc == null)
                    {
                        UError.AddMessage("Usuário sem categoria no SGUn.");
                    }
                    else
                    {
                        /* p/ todos - Evento Congresso */
                        var eventoCongressoId = UAppSettings.GetSetting("EventosCongressos").Split(',').Select(x => Convert.ToInt32(x)).Last();
                        // The congress event is the last id in the comma-separated
                        // EventosCongressos setting; for "10,15,21" that is 21. It must also start
                        // in the current calendar year.
                        var anoAtual = DateTime.Now.Year;
                        var eventoCongresso = repEvento.First(x => eventoCongressoId == x.Id && x.DataInicial.Year == anoAtual);
                        // A null result from the repository adds an error, and no payload is
                        // built.
                        if (eventoCongresso == null)
                        {
                            UError.AddMessage("Não existe evento para o ano atual cadastrado no SGUn.");
                        }
                        else
                        {
                            /* p/ todos */
                            var lstCatImpedidas = new[] { 2, 3, 7, 13 };
                            // Finds the user's inscription in that congress event. It may be null,
                            // and then InscricaoId and CategoriaResidente are 0.
                            var inscricaoUserType = repInscricao.GetInscricaoByUsuario(model, eventoCongresso.Id);
                            // True only for associados: either the category is Aposentado or
                            // EmeritoPermanente, or a current-year anuidade has a confirmed
                            // charge. For every non-associado it is false. It is sent out as
                            // AnuidadeEmDia.
                            var anu_atraso = usuAssoc != null && (Enumerable.Contains(new[] { (int)CategoriaUsuario.Aposentado, (int)CategoriaUsuario.EmeritoPermanente }, usuAssoc.AssociadoId) || usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == anoAtual && x.Cobranca.StatusCobranca == StatusCobranca.Confirmada));
                            var doc_ok = repEvento.IsDocOK(usuAssoc, usuNaoAssoc);
                            var doc_sge_ok = repEvento.IsDocSgeOK(usuAssoc, usuNaoAssoc);
                            // The inscription's charge is loaded only when the inscription has a
                            // non-blank token. PagamentoOk depends on this charge being confirmed.
                            var type_c = inscricaoUserType != null && !string.IsNullOrWhiteSpace(inscricaoUserType.TokenCobranca) ? repCobrança.GetCobrancaByTokenCobranca(inscricaoUserType.TokenCobranca) : null;
                            // Uses the first address of type "Residencial". Without one, city and
                            // state are sent as empty strings.
                            var type_e = usuario.Enderecos != null ? usuario.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial") : null;
                            var nomeCracha = usuario.NomeCracha ?? usuario.Nome;
                            // Badge names longer than 20 characters with three or more words are
                            // cut to their first and last word. "Aaaa Bbbbb Ccccc Ddddd" (22
                            // characters) becomes "Aaaa Ddddd"; a long two-word name is kept
                            // unchanged.
                            if (nomeCracha.Length > 20)
                            {
                                var row = nomeCracha.Split(' ');
                                if (row.Length > 2)
                                {
                                    nomeCracha = row.First() + " " + row.Last();
                                }
                            }
                            // Stays 0 unless the current-year anuidade is confirmed and has a
                            // payment with a receivable. Then it takes ValorPago from that
                            // receivable.
                            var vlrPg = 0M;

                            if (usuAssoc != null && usuario.Anuidades != null && usuario.Anuidades.Count() > 0)
                            {
                                var anuGerada = usuario.Anuidades.Where(x => x.Anuidade.AnoAnuidade == anoAtual && x.Cobranca.StatusCobranca == StatusCobranca.Confirmada && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null).FirstOrDefault();

                                vlrPg = anuGerada != null ? anuGerada.Cobranca.Pagamento.Recebivel.ValorPago : 0;
                            }

                            // Associado is also true for non-associados in the listed categories.
                            // AnuidadeOuDocOk is true for an associado with dues and documents in
                            // order, or for a non-associado whose category requires documents and
                            // whose documents are OK; other non-associados get false.
                            retorno = UMessage.SendSuccess(new
                            {
                                Id = usuario.Id,
                                Nome = usuario.Nome,
                                NomeCracha = nomeCracha,
                                Associado = usuAssoc != null || lstCatImpedidas.Contains(usuNaoAssoc.NaoAssociadoId), /* warning: precaução com dados legados */
                                TipoCategoria = usuAssoc != null ? "Associado" : "Não Associado",
                                SituacaoCategoria = usuAssoc != null ? (int)CategoriaInscricaoE.Associado : (int)CategoriaInscricaoE.NaoAssociado,
                                CategoriaUsuario = usuAssoc != null ? usuAssoc.Associado.Tipo : usuNaoAssoc.NaoAssociado.Tipo,
                                CategoriaId = usuAssoc != null ? usuAssoc.AssociadoId : usuNaoAssoc.NaoAssociadoId,
                                AnuidadeEmDia = anu_atraso,
                                DocumentacaoOk = doc_ok,
                                DocumentacaoSgeOk = doc_sge_ok,
                                AnuidadeOuDocOk = (anu_atraso && doc_ok) || (usuNaoAssoc != null && usuNaoAssoc.NaoAssociado.RequerDocumento && doc_ok), /* precaução - se for de categoria que requer documento, então precisa entregar obrigatoriamente */
                                InscricaoId = inscricaoUserType == null ? 0 : inscricaoUserType.Id,
                                PagamentoOk = type_c != null && type_c.StatusCobranca == StatusCobranca.Confirmada,
                                CidadeResidencial = type_e != null ? type_e.Cidade : "",
                                EstadoResidencial = type_e != null ? type_e.Estado : "",
                                ValorAnui = vlrPg,
                                CategoriaResidente = inscricaoUserType == null ? 0 : inscricaoUserType.CaegoriaResidente,
                                EntregaCracha = inscricaoUserType != null && ((inscricaoUserType.ReceberCrachaEmCasa == true) || inscricaoUserType.EntregaCrachaSge != null),
                                CRM = usuario.Crm,
                                CRMUF = usuario.CrmUf
                            });
                        }
                    }
                }

                // Any message added above, including one from an earlier step, turns the reply
                // into the error response, and the retorno built so far is discarded.
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }

                return retorno;
            });
        }

        public bool ExisteLogin(string model)
        {
            return Execute("ExisteLogin", model, (unit) =>
            {
                // Returns the repository's bool directly, without a UMessage wrapper.
                return unit.GetRepUsuario().CheckExisteLogin(model);
            });
        }
    }
}
