/*
 * Lets staff import event registrations and attendance from uploaded lists, and runs single user,
 * charge, registration and e-mail maintenance jobs. The two upload methods start their work
 * through BeginInvoke on an AsyncExecute delegate and return a fixed "processing" message at once.
 * The work then runs on its own: each row that cannot be handled is collected, the collected rows
 * are written to an .xls file under the given path, and a link to it reaches admin users as a
 * notification. The other methods run synchronously through Execute or their own UnitOfWork and
 * return a message string or a model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;

using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Evento;
using SgunModels.Models;
using Business.Repositories;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Each entry in model.Inscritos is matched to a user by login, falling back to name, and
        /// registered with DarBaixa set and the row's attendance flag. Rows that are skipped or
        /// only partly accepted go to the report with a reason. A model with EventoId of zero or
        /// less does nothing, yet the caller still gets the processing message.
        /// </summary>
        public string UploadInscritos(UploadInscritosModel model, string path)
        {
            AsyncExecute test = new AsyncExecute(Execute<string>);
            _test = true;
            // The lambda receives the unit of work that Execute supplies, and every repository
            // below comes from it. Callback and state are null, so nothing waits for the result
            // and the empty string it returns is discarded.
            test.BeginInvoke("UploadInscritos", model, (unit =>
            {
                if(model.EventoId > 0)
                {
                    RepUsuario repUser = unit.GetRepUsuario();
                    RepEvento repEve = unit.GetRepEvento();
                    RepCupom repCupom = unit.GetRepCupom();
                    RepNotificacao repNotificacao = unit.GetRepNotificacao();

                    try
                    {
                        List<InscritoModel> listNaoInscritos = new List<InscritoModel>();
                        model.Inscritos.ForEach(i =>
                        {
                            // Each row has its own try, so one failing row sends a notification to
                            // user 1 and the loop moves on to the next row. A row that fails this
                            // way is not added to the report.
                            try
                            {
                                Usuario user = repUser.GetUsuarioByLogin(i.UsuarioLogin) ?? repUser.GetUsuarioByName(i.UsuarioNome);
                                if (user != null)
                                {
                                    string tipoInscricao = !string.IsNullOrEmpty(i.TipoInscricao) ? i.TipoInscricao : string.Empty;
                                    string categoriaInscricao = !string.IsNullOrEmpty(i.CategoriaInscricao) ? i.CategoriaInscricao : string.Empty;
                                    // An unknown coupon code gives an empty Cupom rather than
                                    // null. The registration then goes ahead without a coupon, and
                                    // the row is reported further down.
                                    Cupom cupom = repCupom.First(x => x.CodigoIdentificador == i.CupomUtilizado.Trim()) ?? new Cupom();
                                    // The event must have at least one beneficiary, because First
                                    // throws on an empty set. This is looked up again for every
                                    // row.
                                    int beneficiarioId = repEve.GetEventoById(model.EventoId).BeneficiariosBoletoEvento.First().Id;
                                    // Only the relation with no DataFim counts as current. If
                                    // there is no current Associado relation, exactly one current
                                    // NaoAssociado relation must exist, because Single throws on
                                    // zero or on several and sends the row to the catch.
                                    int associadoId = user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue) ? user.RelUsuarioAssociado.Single(x => !x.DataFim.HasValue).Associado.Id : user.RelUsuarioNaoAssociado.Single(x => !x.DataFim.HasValue).NaoAssociado.Id;
                                    TipoAssociacao tipoAssociacao = user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue) ? TipoAssociacao.Sócio : TipoAssociacao.NãoSócio;

                                    // MEMBROS NÃO PODEM SER NÃO SÓCIOS, DESCONSIDERAR E INFORMAR O USUÁRIO
                                    if ((associadoId == 8 || associadoId == 9) && tipoAssociacao == TipoAssociacao.NãoSócio) 
                                    {
                                        // The user is not registered at all here, only reported
                                        // with this reason.
                                        listNaoInscritos.Add(new InscritoModel { UsuarioLogin = i.UsuarioLogin, UsuarioNome = i.UsuarioNome, MotivoNaoInscrito = "Não sócio com a categoria Fornecedor/Patrocinador" });
                                    }
                                    else
                                    {
                                        AddInscricaoModel inscritoModel = new AddInscricaoModel
                                        {
                                            UsuarioId = user.Id,
                                            EventoId = model.EventoId,
                                            Categoria = categoriaInscricao,
                                            TipoAssociacao = tipoInscricao,
                                            BeneficiarioBoletoEventoId = beneficiarioId,
                                            Cupom = cupom.CodigoIdentificador,
                                            PresencaEvento = i.Compareceu,
                                            DarBaixa = true
                                        };

                                        // The outcome is read from UError rather than from a
                                        // return value, so the check that follows has to come
                                        // straight after this call.
                                        AddInscricaoMedicos(inscritoModel);

                                        if (UError.HasErrors())
                                        {
                                            // Only the first error message is kept as the reason
                                            // for the row.
                                            listNaoInscritos.Add(new InscritoModel { UsuarioLogin = i.UsuarioLogin, UsuarioNome = i.UsuarioNome, MotivoNaoInscrito = UError.Messages.First().ToString() });
                                        }
                                        else if (!string.IsNullOrWhiteSpace(i.CupomUtilizado) && string.IsNullOrWhiteSpace(cupom.CodigoIdentificador))
                                        {
                                            // The registration was created, but the row is still
                                            // reported so the uploader learns that the coupon was
                                            // dropped.
                                            listNaoInscritos.Add(new InscritoModel { UsuarioLogin = i.UsuarioLogin, UsuarioNome = i.UsuarioNome, MotivoNaoInscrito = "Inscrito sem cupom, pois cupom " + i.CupomUtilizado + " é inválido." });
                                        }
                                    }
                                }
                                else
                                {
                                    listNaoInscritos.Add(new InscritoModel { UsuarioLogin = i.UsuarioLogin, UsuarioNome = i.UsuarioNome, MotivoNaoInscrito = "Usuário não encontrado no SGUN" });
                                }
                            }
                            catch (Exception e)
                            {
                                repNotificacao.Add(repUser.GetUsuarioById(1), "No upload de inscritos, ocorreu o seguinte erro:<br/>" + e.Message);
                                repNotificacao.SaveChanges();
                            }
                        });

                        if (listNaoInscritos.Any())
                        {
                            byte[] buffer = new UExcel().ExportNaoInscritos(listNaoInscritos);

                            // The file name holds only the event id, so a later upload for the
                            // same event overwrites this report.
                            FileStream f = File.Create(path + "/Arquivos/PDF/Nao-inscritos-" + model.EventoId + ".xls");
                            f.Write(buffer, 0, buffer.Length);
                            f.Close();
                        }

                        // The public URL is the UrlPath setting followed by the same relative name
                        // used for the file on disk.
                        string returnFilePath = string.Format("{0}{1}", UAppSettings.GetSetting("UrlPath"), "/Arquivos/PDF/Nao-inscritos-" + model.EventoId + ".xls");
                        // Every admin whose Categoria is SgunCentral gets a notification, and all
                        // of them are saved together by the single SaveChanges that follows.
                        repUser.Where(x => x.IsAdmin && x.Categoria == (int) Categoria.SgunCentral).ToList().ForEach(u =>
                        {
                            repNotificacao.Add(u, "<a href='" + returnFilePath + "'>O upload de inscritos foi finalizado. Clique aqui para obter a lista de usuários nao inscritos</a>");
                        });

                        repNotificacao.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        // An error outside the per-row handling, for example while writing the
                        // file, stops the rest of the job and is reported only to user 1.
                        repNotificacao.Add(repUser.GetUsuarioById(1), "No upload de inscritos, ocorreu o seguinte erro:<br/>" + e.Message);
                        repNotificacao.SaveChanges();
                    }
                }

                return "";
            }), null, null);
            
            return "O arquivo esta sendo processado, ao fim do processo será enviada uma notificação no topo da página com o resultado.";
        }

        /// <summary>
        /// Each login in model.Login marks that user's existing registration for the event as
        /// attended. Logins with no registration go to the report. New registrations are never
        /// created here.
        /// </summary>
        public string UploadPresencas(UploadPresencasModel model, string path)
        {
            AsyncExecute test = new AsyncExecute(Execute<string>);

           _test = true;
            test.BeginInvoke("UploadPresencas", model, (unit =>
            {
                if (model.EventoId > 0)
                {
                    RepUsuario repUser = unit.GetRepUsuario();
                    RepNotificacao repNotificacao = unit.GetRepNotificacao();
                    RepInscricao repInscricao = unit.GetRepInscricao();

                    try
                    {
                        List<InscritoModel> listNaoInscritos = new List<InscritoModel>();

                        model.Login.ForEach(i =>
                        {
                            try
                            {
                                // The user is fetched only to put a name in the report. A login
                                // that matches no user gets an empty name.
                                Usuario user = repUser.GetUsuarioByLogin(i);

                                Inscricao inscrito = repInscricao.GetInscricaoByUsuario(i, model.EventoId);

                                if (inscrito != null)
                                {
                                    inscrito.PresencaEvento = true;
                                    // Changes are saved once per row, so presences marked before a
                                    // later failure stay saved.
                                    repInscricao.Update(inscrito);
                                    repInscricao.SaveChanges();
                                }
                                else
                                {
                                    listNaoInscritos.Add(new InscritoModel { UsuarioLogin = i, UsuarioNome = user != null ? user.Nome : "", MotivoNaoInscrito = "Inscrição não encontrada no evento." });
                                }
                            }
                            catch (Exception e)
                            {
                                // The message text speaks of the registration upload even though
                                // this is the presence upload, and it goes to user 1 only.
                                repNotificacao.Add(repUser.GetUsuarioById(1), "No upload de inscritos, ocorreu o seguinte erro:<br/>" + e.Message);
                                repNotificacao.SaveChanges();
                            }
                        });

                        if (listNaoInscritos.Any())
                        {
                            byte[] buffer = new UExcel().ExportNaoInscritos(listNaoInscritos);

                            // The name carries a separate "para-presenca" part, so this report
                            // never overwrites the one written by UploadInscritos for the same
                            // event.
                            FileStream f = File.Create(path + "/Arquivos/PDF/Nao-inscritos-para-presenca-" + model.EventoId + ".xls");
                            f.Write(buffer, 0, buffer.Length);
                            f.Close();
                        }

                        string returnFilePath = string.Format("{0}{1}", UAppSettings.GetSetting("UrlPath"), "/Arquivos/PDF/Nao-inscritos-para-presenca-" + model.EventoId + ".xls");
                        repUser.Where(x => x.IsAdmin && x.Categoria == (int) Categoria.SgunCentral).ToList().ForEach(u =>
                        {
                            repNotificacao.Add(u, "<a href='" + returnFilePath + "'>O Upload de Presenças foi finalizado. Clique aqui para obter a lista de usuários nao inscritos</a>");
                        });

                        repNotificacao.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        // Unlike UploadInscritos, an error outside the rows here is reported to
                        // all SgunCentral admins rather than to user 1.
                        repUser.Where(x => x.IsAdmin && x.Categoria == (int) Categoria.SgunCentral).ToList().ForEach(u =>
                        {
                            repNotificacao.Add(u, "No Upload de Presenças, ocorreu o seguinte erro:<br/>" + e.Message);
                        });

                        repNotificacao.SaveChanges();
                    }

                }

                return "";
            }),null,null);

            return "O arquivo esta sendo processado, ao fim do processo será enviada uma notificação no topo da página com o resultado.";

        }

        /// <summary>
        /// Sets the user's Atualizado flag. An unknown id changes nothing and returns an error
        /// message rather than throwing.
        /// </summary>
        public string SetAtualizado(int idUsuario)
        {
            return Execute<string>("SetAtualizado", idUsuario, (unit =>
            {
                RepUsuario repUsuario = unit.GetRepUsuario();
                var usuario = repUsuario.GetUsuarioById(idUsuario);
                if (usuario != null)
                {
                    usuario.Atualizado = true;
                    repUsuario.Update(usuario);
                    repUsuario.SaveChanges();

                    return UMessage.SendSuccess("Status atualizado com sucesso.");
                }
                else
                {
                    return UMessage.SendMessage("Erro ao setar atualização de perfil.", UMessageType.Error);
                }
            }));
        }

        public string DeleteCobrancaWithPagamento(string model)
        {
            // The string from the domain method is passed back unchanged as the response.
            return Execute("DeleteCobrancaWithPagamento", model, (unit => unit.GetCobrancaDomain().DeleteCobrancaSemPagamento(model)));
        }

        public string DeleteListAnuidadeGeradaWithPagamento(int[] model)
        {
            // The domain returns a bool. On false the response is built from whatever UError has
            // collected.
            return Execute("DeleteListAnuidadeGeradaWithPagamento", model, (unit => unit.GetAnuidadeDomain().DeleteSemPagamento(model) ? UMessage.SendSuccess("Anuidades excluidas com sucesso!") : UMessage.SendErrors()));
        }

        public string DeleteInscricaoWithPagamento(int model)
        {
            return Execute("DeleteInscricaoWithPagamento", model, unit =>
            {
                // The domain call returns nothing, so success is judged only by whether UError
                // holds errors afterwards.
                unit.GetEventoDomain().DeleteInscricaoNaoPaga(model);
                return !UError.HasErrors() ? UMessage.SendSuccess("Inscrição removida com sucesso") : UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Sends a "registration paid" e-mail for each paid charge from the Eventos application
        /// whose HasSentEmail is still false, then sets that flag. Because of the flag, running it
        /// again skips charges that were already handled. It opens its own UnitOfWork instead of
        /// going through Execute.
        /// </summary>
        public string SendEmailsInscricoesPaga()
        {
            using (var unit = new UnitOfWork())
            {
                var repCobranca = unit.GetRepCobranca();
                var repInscricao = unit.GetRepInscricao();
                var repUsuario = unit.GetRepUsuario();

                var cobrancas = repCobranca.Where(x => x.AplicacaoId == (int) EnumAplicacao.Eventos && x.StatusCobranca == StatusCobranca.Paga && !x.HasSentEmail);
                try
                {
                    // Changes are saved in batches: the first save comes after 10 charges, and
                    // after that every 100. For example, with 250 charges the saves happen after
                    // charge 10, charge 110 and charge 210, and the final save picks up the last
                    // 40.
                    int count = 10;
                    cobrancas.ToList().ForEach(c =>
                    {
                        EmailUsuario email = new EmailUsuario(c.UsuarioCobranca.Email, c.UsuarioCobranca.Nome);
                        var inscricao = repInscricao.GetInscricaoByTokenCobranca(c.TokenCobranca);
                        var user = repUsuario.GetUsuarioByLogin(c.UsuarioCobranca.LoginUsuario);
                        email.EnviarNotificaçãoInscricaoPaga(inscricao, user);
                        // The flag is set only after the e-mail call returns, so a charge whose
                        // e-mail threw stays unflagged and is tried again on the next run.
                        c.HasSentEmail = true;
                        repCobranca.Update(c);
                        if (--count <= 0)
                        {
                            repCobranca.SaveChanges();
                            count = 100;
                        }
                    });

                    repCobranca.SaveChanges();
                }
                catch (Exception e)
                {
                    // Saving here keeps the flags of e-mails already sent in the unsaved part of
                    // the current batch, so those users are not e-mailed twice. The failing charge
                    // and every charge after it are left for a later run.
                    repCobranca.SaveChanges();
                    return "Não foi possivel enviar os emails devido ao seguinte erro: <br/>" + e.Message;
                }
            }

            return "Emails enviados com sucesso!";
        }

        public string DeleteUsuario(int usuarioId)
        {
            // The domain's bool decides the response: a success message, or the errors collected
            // in UError.
            return Execute("DeleteUsuario", usuarioId, (unit => unit.GetUsuarioDomain().DeleteUsuario(usuarioId) ? UMessage.SendSuccess("Usuário deletado com sucesso.") : UMessage.SendErrors()));
        }

        public UsuarioModel GetUsuarioByInscricaoId(int inscricaoId)
        {
            // The entity from the domain is converted to UsuarioModel by ConvertChilds, which is
            // given the same unit of work.
            return Execute("GetUsuarioByInscricaoId", inscricaoId, unit => unit.GetUsuarioDomain().GetUsuarioByInscricaoId(inscricaoId).ConvertChilds<UsuarioModel>(unit));
        }
    }
}
