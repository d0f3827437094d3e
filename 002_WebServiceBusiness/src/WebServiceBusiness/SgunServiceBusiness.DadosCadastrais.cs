/*
 * Service operations that maintain a user's registration data: Lattes, association, navigation
 * profile, billing charge, billing user and address, passwords, and the education, address, phone
 * and e-mail lists. Each public method hands an operation name, its model and a lambda to Execute;
 * the lambda gets repositories and domain objects from the unit it receives. Problems collect in
 * the shared UError store, where domain and repository calls may also add them. Methods check
 * HasErrors before stamping the user and calling SaveChanges, and answer with UMessage text.
 * Address changes may also generate the current year's annuity slip.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using SgunModels.Models;
using Business;
using Business.Domain;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using BoletoViaEmail = SgunModels.Models.Anuidade.BoletoViaEmail;
using PerfilNavegacaoModel = SgunModels.Models.PerfilNavegacaoModel;
using Data.Entities.Global;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Sets the Lattes value and its public flag, stamps DataAlteracao and saves. The change is
        /// written only by the SaveChanges after Update.
        /// </summary>
        public string UpdateLattes(UpdateSocialModel model)
        {
            return Execute("UpdateLattes", model, (unit) =>
            {
                var repo = unit.GetRepUsuario();
                var usuario = repo.GetUsuarioById(model.UsuarioId);
                if (usuario == null)
                {
                    // This failure also goes out through SendSuccess. The -1 in second place
                    // stands where the success path puts the saved user's id.
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }

                usuario.Lattes = model.Lattes;
                usuario.IsPublicLattes = model.IsPublicLattes;

                usuario.DataAlteracao = DateTime.Now;
                repo.Update(usuario);
                repo.SaveChanges();
                return UMessage.SendSuccess(new List<string> { "Lattes salvo com sucesso.", usuario.Id.ToString() });
            });
        }        
        /// <summary>
        /// All the work is done by the user domain, which returns the message text. The reply pairs
        /// that text with the IdUsuario taken from the model.
        /// </summary>
        public string UpdateAssociado(AssociadoUpdateModel model)
        {
            return Execute("UpdateAssociado", model, unit =>
            {
                var msg = unit.GetUsuarioDomain().UpdateUsuarioAssociacao(unit, model.IdUsuario, model.IsAssociado, model.IdTipo, model.Especialidade, model.KeepDocumentation, model.Atendente);
                return UMessage.SendSuccess(new List<string> { msg, model.IdUsuario.ToString() });
            });
        }
        /// <summary>
        /// Runs the domain's bulk update of aggregate associations. Null is passed to Execute in
        /// place of a model, and the domain's string is returned unchanged.
        /// </summary>
        public string UpdateAsoociacaoAgregados()
        {
            return Execute("UpdateAsoociacaoAgregados", null, unit =>
            {
                var result = unit.GetUsuarioDomain().UpdateAssociacaoAgregados(unit);
                return result;
            });
        }
        /// <summary>
        /// Builds a PerfilNavegacao entity from the model and saves it only when IsInvalid returns
        /// false. Otherwise the errors gathered in UError are sent.
        /// </summary>
        public string UpdatePerfilNavegacao(PerfilNavegacaoModel model)
        {
            return Execute("UpdatePerfilNavegacao", model, unit =>
            {
                // Both the web model and the data-layer type are named PerfilNavegacaoModel. The
                // alias at the top names the web one, so the data one is written with its
                // namespace here.
                var perfilNavegacaoModel = ServiceUtils.ConvertChilds<Data.Entities.PerfilNavegacaoModel>(model);

                var repo = unit.GetRepPerfilNavegacao();
                var obj = new PerfilNavegacao(perfilNavegacaoModel);
                if (repo.IsInvalid(obj))
                    return UMessage.SendErrors();

                repo.SavePerfilNavegacao(obj);
                repo.SaveChanges();

                return UMessage.SendSuccess(new List<string> { "Dados salvos com sucesso.", model.IdUsuario.ToString() });
            });
        }
        
        /// <summary>
        /// Loads the charge by id and overwrites its description and its gross, discount and net
        /// amounts with the model's values. It marks the charge ManuallyEdited before validation,
        /// so the validator sees the new values. A true result from ValidateUpdateDadosCobranca
        /// means validation failed. That result, or any error the domain records, is returned as
        /// UError.ListErrors() inside SendSuccess.
        /// </summary>
        public string UpdateDadosCobranca(CobrancaUpdateModel model)
        {
            return Execute("UpdateDadosCobranca", model, unit =>
            {
                var domain = unit.GetCobrancaDomain();
                var rep = unit.GetRepCobranca();
                var cobranca = rep.GetCobrancaById(model.Cobranca.Id);

                cobranca.DescricaoCobranca = model.Cobranca.DescricaoCobranca;
                cobranca.ValorBruto = model.Cobranca.ValorBruto;
                cobranca.ValorDesconto = model.Cobranca.ValorDesconto;
                cobranca.ValorLiquido = model.Cobranca.ValorLiquido;
                cobranca.ManuallyEdited = true;

                if (rep.ValidateUpdateDadosCobranca(cobranca))
                    return UMessage.SendSuccess(UError.ListErrors());

                // Besides the edited charge, the domain gets the chosen slip beneficiary id and
                // the slip issuer converted to the data-layer CedenteBoleto. It reports problems
                // through UError, which is checked right after.
                domain.UpdateDadosCobranca(cobranca, model.BeneficiarioBoletoId,
                    ServiceUtils.ConvertChilds<CedenteBoleto>(model.CedenteBoleto));

                if (UError.HasErrors())
                    return UMessage.SendSuccess(UError.ListErrors());

                return UMessage.SendSuccess("Cobrança atualizada com sucesso.");
            });
        }

        /// <summary>
        /// Converts the model to a UsuarioCobranca entity. A true result from validation ends the
        /// call with the collected errors. Otherwise the repository's boolean picks between the
        /// success text and the error list.
        /// </summary>
        public string UpdateUsuarioCobranca(UsuarioCobrancaModel model)
        {
            return Execute("UpdateUsuarioCobranca", model, unit =>
            {
                var entity = ServiceUtils.ConvertChilds<UsuarioCobranca>(model);
                var rep = unit.GetRepUsuarioCobranca();
                if (rep.ValidateUpdateUsuarioCobranca(entity))
                    return UMessage.SendErrors();
                return rep.UpdateUsuarioCobranca(entity) ? UMessage.SendSuccess("Usuário atualizado com sucesso.") : UMessage.SendSuccess(UError.ListErrors());
            });
        }

        public string UpdateEnderecoCobranca(EnderecoCobrancaModel model)
        {
            return Execute("UpdateEnderecoCobranca", model, unit =>
            {
                var entity = ServiceUtils.ConvertChilds<EnderecoCobranca>(model);
                var rep = unit.GetRepEnderecoCobranca();
                // A blank LoginUsuario only queues a message in UError; it stops neither
                // validation nor the update. The message reaches the caller through SendErrors if
                // validation fails, or through the HasErrors check at the end.
                if (string.IsNullOrWhiteSpace(model.LoginUsuario))
                    UError.AddMessage("O Login do usuário de cobrança é inválido.");
                if (rep.ValidateUpdateEnderecoCobranca(entity))
                    return UMessage.SendErrors();

                // The login and the AlteraEnderecoCobrancaEmUsuario flag go to the repository
                // along with the entity. Any problem the repository records is read back from
                // UError below.
                rep.UpdateEnderecoCobranca(entity, model.LoginUsuario, model.AlteraEnderecoCobrancaEmUsuario);

                return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Endereço atualizado com sucesso.");
            });
        }

        /// <summary>
        /// Read-side counterpart of UpdatePerfilNavegacao: it builds the same entity from the
        /// model. If IsInvalid rejects it, the caller gets an empty list rather than an error
        /// message.
        /// </summary>
        public List<PerfilNavegacaoModel> GetPerfilNavegacao(PerfilNavegacaoModel model)
        {
            return Execute("GetPerfilNavegacao", model, unit =>
            {
                var perfilNavegacaoModel = ServiceUtils.ConvertChilds<Data.Entities.PerfilNavegacaoModel>(model);

                var repo = unit.GetRepPerfilNavegacao();
                var obj = new PerfilNavegacao(perfilNavegacaoModel);
                if (repo.IsInvalid(obj))
                    return new List<PerfilNavegacaoModel>();

                // ToList runs ObterLista's rows through the projection here, inside the lambda,
                // rather than later when the caller enumerates. Only IdUsuario, Grupo,
                // Identificador and Dados are copied.
                var result = repo.ObterLista(obj).Select(p => new PerfilNavegacaoModel { IdUsuario = p.IdUsuario, Grupo = p.Grupo, Identificador = p.Identificador, Dados = p.Dados }).ToList();
                return result;
            });
        }
        /// <summary>
        /// The user found by UserId must also have UserName as its Login before the repository
        /// changes the password. The repository's reply string is returned as it is.
        /// </summary>
        public string ChangePassword(ChangePasswordModel model)
        {
            return Execute("ChangePassword", model, unit =>
            {
                var rep = unit.GetRepUsuario();
                var usuario = rep.GetUsuarioById(model.UserId);
                if (usuario == null || usuario.Login != model.UserName)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }
                var result = rep.ChangePassword(usuario, model.OldPassword, model.NewPassword, model.IsAdmin);
                // Success is read from the reply text: any reply containing "sucesso", in any
                // letter case, counts. For example "Senha alterada com SUCESSO" lowercases to a
                // match.
                if (result.ToLower().Contains("sucesso"))
                {
                    // em caso de troca de senha por administrador, atualiza data de alteração
                    if (model.UsuarioLogadoId > 0)
                    {
                        usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                        usuario.DataAlteracao = DateTime.Now;

                        // When UsuarioLogadoId is 0 or less, this SaveChanges is skipped and no
                        // audit stamp is written.
                        rep.SaveChanges();
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Code and Password must both be non-blank before the domain is called. Any exception the
        /// domain throws is replaced by a generic critical-error message, so its text never reaches
        /// the caller.
        /// </summary>
        public string ChangePasswordWithCode(ChangePasswordWithCodeModel model)
        {
            return Execute("ChangePasswordWithCode", model, unit =>
            {
                if (string.IsNullOrWhiteSpace(model.Password) || string.IsNullOrWhiteSpace(model.Code))
                    return UMessage.SendMessage("Code e Password são obrigatórios.", UMessageType.Error);

                var domain = unit.GetUsuarioDomain();

                try
                {
                    return domain.ChangePasswordWithCode(model.Code, model.Password);
                }
                catch (Exception)
                {
                    return UMessage.SendMessage("Ocorreu um erro interno no servidor.", UMessageType.ErroCritico);
                }
            });
        }
        /// <summary>
        /// Finds the user by login, records a RecuperaSenha entry and e-mails every address of the
        /// user a link carrying an encoded code.
        /// </summary>
        public string SendEmailChangePassword(RecuperaSenhaModel model)
        {
            return Execute("SendEmailChangePassword", model, unit =>
            {
                var usuario = unit.GetRepUsuario().GetUsuarioByLoginWithIncludes(model.Login);
                if (usuario == null)
                {
                    UError.AddMessage("Não foi possível localizar seu registro.");
                    return UMessage.SendErrors();
                }

                try
                {
                    //Monta o array com os e-mails
                    var strEmails = string.Empty;
                    // Each description is followed by a semicolon, the last included. Two
                    // addresses A and B give "A;B;", and a user with no e-mails gives an empty
                    // string.
                    foreach (var email in usuario.Emails)
                    {
                        strEmails += email.Descricao + ";";
                    }

                    //Cria um registro na RecuperaSenha
                    var recupSenhaRepo = unit.GetRepRecuperaSenha();
                    var rs = new RecuperaSenha { UsuarioId = usuario.Id };
                    recupSenhaRepo.Add(rs);
                    // The new row is saved before the code is built because the code contains
                    // rs.Id.
                    recupSenhaRepo.SaveChanges();
                    // The plain code is the record id and the user id joined by "|": id 15 for
                    // user 42 gives "15|42". It is encoded with Cripto.XoftEncode using the
                    // "Keyword" app setting and appended to UrlRecuperaSenha as the code query
                    // parameter.
                    var conj = rs.Id.ToString() + "|" + rs.UsuarioId;

                    new EmailUsuario(strEmails, usuario.Nome).EnviarNotificaoTrocaDeSenha(string.Format("{0}?code={1}", model.UrlRecuperaSenha, Cripto.XoftEncode(conj, ConfigurationManager.AppSettings["Keyword"])));
                    // On success the reply carries the semicolon-joined list of addresses that
                    // were notified.
                    return UMessage.SendMessage(strEmails);
                }
                catch (Exception e)
                {
                    // Any failure while saving or sending becomes an error reply carrying the
                    // exception's message.
                    UError.AddMessage(e.Message);
                    return UMessage.SendErrors();
                }
            });
        }
        /// <summary>
        /// Marks the user Atualizado and lets the domain add the converted Formacao entries. The
        /// domain's string is the reply.
        /// </summary>
        public string FormacaoAdd(FormacaoAddModel model)
        {
            return Execute("FormacaoAdd", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var usuario = unit.GetRepUsuario().GetUsuarioById(model.UserID);
                usuario.Atualizado = true;

                // Select is lazy, so ConvertChilds runs on each model item only when the domain
                // enumerates formacoes.
                var formacoes = model.Formacoes.Select(ServiceUtils.ConvertChilds<Formacao>);
                var result = domain.FormacaoAdd(usuario, formacoes);
                return result;
            });
        }
        /// <summary>
        /// Removal of education entries by id is handled entirely by the repository, whose reply is
        /// returned.
        /// </summary>
        public string FormacaoRemove(IEnumerable<int> model)
        {
            return Execute("FormacaoRemove", model, unit =>
            {
                var repo = unit.GetRepFormacao();
                var result = repo.FormacaoRemove(model);
                return result;
            });
        }
        /// <summary>
        /// Checks that the user id and login match, replaces education entries by removing and then
        /// adding, and saves the user stamped with UsuarioLogadoId.
        /// </summary>
        public string FormacaoUpdate(FormacaoUpdateModel model)
        {
            return Execute("FormacaoUpdate", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var repo = unit.GetRepUsuario();
                var usuario = repo.GetUsuarioById(model.UsuarioId);
                if (usuario == null || usuario.Login != model.UsuarioLogin)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }
                usuario.Atualizado = true;

                // Removals run first. New entries are added only when nothing was to be removed or
                // DeleteRange returned true, so a failed delete also skips the additions.
                var formacoes = model.NovasFormacoes.Select(ServiceUtils.ConvertChilds<Formacao>);
                //Add
                if (!model.FormacoesRemovidas.Any() || unit.GetRepFormacao().DeleteRange(model.FormacoesRemovidas))
                {
                    domain.AddFormacoes(usuario, formacoes);
                }

                // The stamp and the save happen only when UError holds nothing, whichever call
                // added the errors. The same check then chooses the reply.
                if (!UError.HasErrors())
                {
                    usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                    usuario.DataAlteracao = DateTime.Now;

                    repo.Update(usuario);
                    repo.SaveChanges();
                }
                
                return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Formações salvas com sucesso!");
            });
        }
        /// <summary>
        /// Adds the converted addresses through the domain, then may generate the current year's
        /// annuity slip for the user. The domain's reply is returned whether or not a slip was
        /// generated.
        /// </summary>
        public string EnderecoAdd(EnderecoAddModel model)
        {
            return Execute("EnderecoAdd", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var anuidadeDomain = unit.GetAnuidadeDomain();
                var usuario = unit.GetRepUsuario().GetUsuarioById(model.UserID);
                usuario.Atualizado = true;

                var enderecos = model.Enderecos.Select(ServiceUtils.ConvertChilds<Endereco>);

                // The last annuity is used only for the slip check below.
                var lastAnuidade = anuidadeDomain.GetLastAnuidade();

                var result = domain.EnderecoAdd(usuario, enderecos);

                // The beneficiary is the first one on the last annuity whose annuity year equals
                // the current calendar year. If none matches, no slip is generated.
                var beneficiarioAnuidade = lastAnuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);

                if (beneficiarioAnuidade != null)
                {
                    // A slip is generated only when all of these hold: the user has an association
                    // with no DataFim, has no annuity for the current year, and the first open
                    // association has AssociadoId 2, 3 or 4 or is aggregate, with ValidacaoGarnezo
                    // Validada either way. For example, a validated open association with
                    // AssociadoId 3 and no annuity this year gets a slip. AssociadoId 1 with
                    // IsAgregado false gets none.
                    if (usuario.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                    {
                        if (usuario.Anuidades.All(x => x.Anuidade.AnoAnuidade != DateTime.Now.Year))
                        {
                            // When several associations are open, the first in collection order
                            // decides.
                            var rel = usuario.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);

                            if ((new[] {2, 3, 4}.Contains(rel.AssociadoId) && rel.ValidacaoGarnezo == ValidacaoGarnezo.Validada) || 
                                (rel.IsAgregado && rel.ValidacaoGarnezo == ValidacaoGarnezo.Validada))                                
                            {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, lastAnuidade.Id, usuario.Id, 1, beneficiarioAnuidade.BeneficiarioBoletoId, true);
                            }
                        }
                    }
                }

                return result;
            });
        }
        /// <summary>
        /// Removal of addresses by id is handled entirely by the repository, whose reply is
        /// returned.
        /// </summary>
        public string EnderecoRemove(IEnumerable<int> model)
        {
            return Execute("EnderecoRemove", model, unit =>
            {
                var repo = unit.GetRepEndereco();
                var result = repo.EnderecoRemove(model);
                return result;
            });
        }
        /// <summary>
        /// Checks that the user id and login match, adds the new addresses, removes the listed ones
        /// while keeping at least one, runs the same annuity-slip check as EnderecoAdd, and saves
        /// if UError stays empty.
        /// </summary>
        public string EnderecoUpdate(EnderecoUpdateModel model)
        {
            return Execute("EnderecoUpdate", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var anuidadeDomain = unit.GetAnuidadeDomain();
                var repo = unit.GetRepUsuario();
                var usuario = repo.GetUsuarioById(model.UsuarioId);
                if (usuario == null || usuario.Login != model.UsuarioLogin)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }
                usuario.Atualizado = true;
                // A null EnderecoInvalido leaves the flag alone here, but the final save block
                // sets it to false in that case.
                if (model.EnderecoInvalido != null)
                    usuario.EnderecoInvalido = model.EnderecoInvalido.Value;

                var enderecos = model.NovosEnderecos.Select(ServiceUtils.ConvertChilds<Endereco>);
                // Unlike the other list updates, new addresses are added before any removal.
                domain.AddEnderecos(usuario, enderecos);
                
                // The count is usuario.Enderecos at this point minus the ids to remove. With 3
                // addresses and 2 removals it is 1, so the delete runs. With 2 and 2 it is 0:
                // nothing is deleted and the slip check is skipped, though the user is still saved
                // if no error was recorded.
                var enderecosAtuais = usuario.Enderecos.Count() - model.EnderecosRemovidas.Count();
                if (!UError.HasErrors() &&
                    (!model.EnderecosRemovidas.Any() || enderecosAtuais > 0 && unit.GetRepEndereco().DeleteRange(model.EnderecosRemovidas)))
                {
                    // Same slip rule as in EnderecoAdd. It runs only after a successful delete, or
                    // when nothing was to be removed.
                    var lastAnuidade = anuidadeDomain.GetLastAnuidade();

                    var beneficiarioAnuidade = lastAnuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);

                    if (beneficiarioAnuidade != null)
                    {
                        if (usuario.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                        {
                            if (usuario.Anuidades.All(x => x.Anuidade.AnoAnuidade != DateTime.Now.Year))
                            {
                                var rel = usuario.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);

                                if ((new[] { 2, 3, 4 }.Contains(rel.AssociadoId) && rel.ValidacaoGarnezo == ValidacaoGarnezo.Validada) ||
                                    (rel.IsAgregado && rel.ValidacaoGarnezo == ValidacaoGarnezo.Validada))
                                {
                                    anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, lastAnuidade.Id, usuario.Id, 1, beneficiarioAnuidade.BeneficiarioBoletoId, true);
                                }
                            }
                        }
                    }
                }

                if (!UError.HasErrors())
                {
                    usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                    usuario.DataAlteracao = DateTime.Now;
                    // This assignment overrides the one made earlier, so a null model value is
                    // saved as false.
                    usuario.EnderecoInvalido = model.EnderecoInvalido ?? false;

                    repo.Update(usuario);
                    repo.SaveChanges();
                }                

                return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Endereços salvos com sucesso!");
            });
        }
        /// <summary>
        /// Marks the user Atualizado and lets the domain add the converted phones. The domain's
        /// string is the reply.
        /// </summary>
        public string TelefoneAdd(TelefoneAddModel model)
        {
            return Execute("TelefoneAdd", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var usuario = unit.GetRepUsuario().GetUsuarioById(model.UserID);
                usuario.Atualizado = true;

                var telefones = model.Telefones.Select(ServiceUtils.ConvertChilds<Telefone>);
                var result = domain.TelefoneAdd(usuario, telefones);
                return result;
            });
        }
        /// <summary>
        /// Removal of phones by id is handled entirely by the repository, whose reply is returned.
        /// </summary>
        public string TelefoneRemove(IEnumerable<int> model)
        {
            return Execute("TelefoneRemove", model, unit =>
            {
                var repo = unit.GetRepTelefone();
                var result = repo.TelefoneRemove(model);
                return result;
            });
        }
        /// <summary>
        /// Same flow as FormacaoUpdate: the id and login must match, removals run before additions,
        /// and the user is stamped and saved only when UError is empty.
        /// </summary>
        public string TelefoneUpdate(TelefoneUpdateModel model)
        {
            return Execute("TelefoneUpdate", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var repo = unit.GetRepUsuario();
                var usuario = repo.GetUsuarioById(model.UsuarioId);
                if (usuario == null || usuario.Login != model.UsuarioLogin)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }
                usuario.Atualizado = true;

                // The conversion is lazy and runs only if AddTelefones enumerates; the additions
                // are skipped when DeleteRange returns false.
                var telefones = model.NovosTelefones.Select(ServiceUtils.ConvertChilds<Telefone>);
                //Add
                if (!model.TelefonesRemovidos.Any() || unit.GetRepTelefone().DeleteRange(model.TelefonesRemovidos))
                {
                    domain.AddTelefones(usuario, telefones);
                }
                
                if (!UError.HasErrors())
                {
                    usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                    usuario.DataAlteracao = DateTime.Now;

                    repo.Update(usuario);
                    repo.SaveChanges();
                }
                
                return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Telefones salvos com sucesso!");
            });
        }
        /// <summary>
        /// Marks the user Atualizado and lets the domain add the converted e-mails. The domain's
        /// string is the reply.
        /// </summary>
        public string EmailAdd(EmailAddModel model)
        {
            return Execute("EmailAdd", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var usuario = unit.GetRepUsuario().GetUsuarioById(model.UserID);
                usuario.Atualizado = true;

                var emails = model.Emails.Select(ServiceUtils.ConvertChilds<Email>);
                var result = domain.EmailAdd(usuario, emails);
                
                return result;
            });
        }
        /// <summary>
        /// Removal of e-mails by id is handled entirely by the repository, whose reply is returned.
        /// </summary>
        public string EmailRemove(IEnumerable<int> model)
        {
            return Execute("EmailRemove", model, unit =>
            {
                var repo = unit.GetRepEmail();
                var result = repo.EmailRemove(model);
                return result;
            });
        }
        /// <summary>
        /// Same flow as FormacaoUpdate: the id and login must match, removals run before additions,
        /// and the user is stamped and saved only when UError is empty.
        /// </summary>
        public string EmailUpdate(EmailUpdateModel model)
        {
            return Execute("EmailUpdate", model, unit =>
            {
                var domain = unit.GetUsuarioDomain();
                var repo = unit.GetRepUsuario();
                var usuario = repo.GetUsuarioById(model.UsuarioId);
                if (usuario == null || usuario.Login != model.UsuarioLogin)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }
                usuario.Atualizado = true;

                // The conversion is lazy and runs only if AddEmails enumerates; the additions are
                // skipped when DeleteRange returns false.
                var emails = model.NovosEmails.Select(ServiceUtils.ConvertChilds<Email>);
                //Add
                if (!model.EmailsRemovidos.Any() || unit.GetRepEmail().DeleteRange(model.EmailsRemovidos))
                {
                    domain.AddEmails(usuario, emails);
                }

                if (!UError.HasErrors())
                {
                    usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                    usuario.DataAlteracao = DateTime.Now;

                    repo.Update(usuario);
                    repo.SaveChanges();
                }
                
                return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Emails salvos com sucesso!");
            });
        }

    }
}
