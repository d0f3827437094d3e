/*
 * Two service operations apply a member's edited profile to the stored user record and may then
 * issue the current year's annual fee slip. Each runs its delegate through Execute, which supplies
 * the unit of work and returns the delegate's string. The request model becomes a detached Usuario
 * that only supplies values; the record loaded by Id is the one changed and saved. Contact data is
 * replaced by type, and validation errors collected in UError stop the save. Only after saving
 * does the fee step run. The V2 variant also copies NomeCracha but skips the specialty,
 * billing-flag and Atualizado updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using SgunModels.Models;
using Business;
using Business.Utils;
using Data.Entities;
using Data.Entities.Global;
using Business.Domain;
using BoletoNet;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq.Expressions;
using Data.Entities.Anuidade;
using System.Transactions;
using Data.Entities.Financeiro;
using System.ServiceModel.Activation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Web;

namespace WebServiceBusiness  {
    public partial class SgunServiceBusiness {

        #region Atualização dos dados do associado

        /// <summary>
        /// Returns the message string built by UMessage: an exception message on a login clash, the
        /// queued errors when validation fails, or a success message once changes are saved.
        /// </summary>
        public string AtualizarDadosUsuario(AtualizacaoUserModel model) {
            // The operation name and model are handed to Execute along with the delegate, and the
            // delegate's return value becomes this method's result.
            return Execute("AtualizarDadosUsuario", model, (Func<Business.UnitOfWork, string>)
            delegate (Business.UnitOfWork unit) {
                var repUsuario = unit.GetRepUsuario();
                var repTelefone = unit.GetRepTelefone();
                var repEmail = unit.GetRepEmail();
                var repEndereco = unit.GetRepEndereco();
                // This converted copy is read only for its values; usr below is the repository
                // record that is modified and written back.
                Usuario usuario = ServiceUtils.ConvertChilds<Usuario>(model.Usuario);
                Usuario usr = repUsuario.GetUsuarioById(usuario.Id);

                // The lookup runs only when the login changes, so keeping one's own login never
                // clashes with oneself. Nothing has been modified yet, so returning here leaves
                // the stored record untouched.
                if (usuario.Login != usr.Login && repUsuario.GetUsuarioByLogin(usuario.Login) != null) {
                    return UMessage.SendMessage("Não foi possivel salvar as alterações pois já existe um usuário cadastrado com esse CPF.", UMessageType.Exception); ;
                }

                // These fields are overwritten unconditionally, so a null or empty value in the
                // request clears the stored value.
                usr.Nome = usuario.Nome;
                usr.Rg = usuario.Rg;
                usr.DataNascimento = usuario.DataNascimento;
                usr.Sexo = usuario.Sexo;
                usr.EstadoCivil = usuario.EstadoCivil;
                usr.DataAlteracao = DateTime.Now;
                usr.Login = usuario.Login;

                // Only the open non-associate relationship (no DataFim) gets the specialty. Closed
                // relationships are left alone, and if there is no open one the value is ignored.
                var relNaoAssociado = usr.RelUsuarioNaoAssociado.FirstOrDefault(x => !x.DataFim.HasValue);
                if (relNaoAssociado != null) {
                    relNaoAssociado.Especialidade = model.Especialidade;
                }

                // A blank or whitespace password keeps the stored one; otherwise the new password
                // is encoded with the key read from the "Keyword" setting.
                if (!string.IsNullOrWhiteSpace(usuario.Senha)) {
                    string wsKey = UAppSettings.GetSetting("Keyword");
                    usr.Senha = Cripto.XoftEncode(usuario.Senha, wsKey);
                }

                // If the request omits the institution, an empty model is put in its place so the
                // copies below read nulls instead of throwing. When an institution already exists,
                // that same object is edited in place, so skipping the assignment after a failed
                // check does not undo the edits. The queued error still prevents SaveChanges.
                if (RepUsuario.IsResidente(usr)) {
                    if (!model.HasInstituicao || model.Usuario.InstituicaoResidencia == null) {
                        model.Usuario.InstituicaoResidencia = new InstituicaoResidenciaModel();
                    }

                    InstituicaoResidencia instituicaoResidencia = usr.InstituicaoResidencia ?? new InstituicaoResidencia();
                    instituicaoResidencia.Nome = model.Usuario.InstituicaoResidencia.Nome;
                    instituicaoResidencia.Estado = model.Usuario.InstituicaoResidencia.Estado;
                    instituicaoResidencia.Cidade = model.Usuario.InstituicaoResidencia.Cidade;
                    bool instituicaoValida = true;

                    // The institution is mandatory only while an associate relationship is open.
                    // Without one, a blank institution is accepted and stored.
                    if (usr.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue)) {
                        if (string.IsNullOrWhiteSpace(instituicaoResidencia.Nome) ||
                        string.IsNullOrWhiteSpace(instituicaoResidencia.Estado) ||
                        string.IsNullOrWhiteSpace(instituicaoResidencia.Cidade)) {
                            UError.AddMessage("A instituição de residência é de preenchimento obrigatório.");
                            instituicaoValida = false;
                        }
                    }

                    if (instituicaoValida) {
                        usr.InstituicaoResidencia = instituicaoResidencia;
                    }
                }
                // Each flag chooses between the request value and null, so a cleared flag erases a
                // previously stored CRM, CRM state or TEGO.
                usr.Crm = model.HasCrm ? usuario.Crm : null;
                usr.CrmUf = model.HasCrm ? usuario.CrmUf : null;
                usr.Tego = model.HasTego ? usuario.Tego : null;

                // The collections may be null on a loaded record, so each is initialised before
                // the Where, Add and ForEach calls below use it.
                if (usr.Telefones == null) { usr.Telefones = new List<Telefone>(); }
                if (usr.Enderecos == null) { usr.Enderecos = new List<Endereco>(); }
                if (usr.Emails == null) { usr.Emails = new List<Email>(); }

                // ToList takes a snapshot before deleting, so removing items does not disturb the
                // enumeration. Every stored email is deleted and replaced by the first email from
                // the request.
                usr.Emails.ToList().ForEach(c => repEmail.Delete(c));
                usr.Emails.Add(usuario.Emails.FirstOrDefault());

                // Incoming numbers are normalised with LimparTelefone before they are attached;
                // phones with a null number are skipped.
                foreach (var tel in usuario.Telefones.Where(x => x.Numero != null)) {
                    tel.Numero = tel.Numero.LimparTelefone();
                }

                // Each phone type follows one rule: with the flag set, stored phones of that type
                // are deleted and the request's first phone of that type is added. First throws if
                // the request lacks one. With the flag clear, stored phones of that type are only
                // deleted. Example: stored residential and mobile, HasTelResidencial true and
                // HasTelCelular false, ends with the new residential phone and no mobile.
                if (model.HasTelResidencial) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Residencial).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Residencial));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Residencial)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Residencial).ToList().ForEach(b => repTelefone.Delete(b));
                }

                // Commercial phones follow the same replace-or-delete rule, keyed on
                // HasTelComercial.
                if (model.HasTelComercial) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Comercial).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Comercial));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Comercial)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Comercial).ToList().ForEach(b => repTelefone.Delete(b));
                }

                // Mobile phones follow the same rule, keyed on HasTelCelular.
                if (model.HasTelCelular) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Celular).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Celular));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Celular)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Celular).ToList().ForEach(b => repTelefone.Delete(b));
                }

                // The residential address is always replaced, so the request must contain one or
                // First throws. The billing flag is cleared on every stored address first, so only
                // addresses added from the request can carry it afterwards.
                usr.Enderecos.Where(x => x.Tipo == "Residencial").ToList().ForEach(e => repEndereco.Delete(e));
                usr.Enderecos.Where(x => x.DeCobranca).ToList().ForEach(e => e.DeCobranca = false);
                usr.Enderecos.Add(usuario.Enderecos.First(x => x.Tipo == "Residencial"));

                // The commercial address follows the same replace-or-delete rule as the phones,
                // keyed on HasEndComercial.
                if (model.HasEndComercial) {
                    usr.Enderecos.Where(x => x.Tipo == "Comercial").ToList().ForEach(e => repEndereco.Delete(e));
                    usr.Enderecos.Add(usuario.Enderecos.First(x => x.Tipo == "Comercial"));
                } else if (usr.Enderecos.Any(x => x.Tipo == "Comercial")) {
                    usr.Enderecos.Where(x => x.Tipo == "Comercial").ToList().ForEach(e => repEndereco.Delete(e));
                }

                // The record is marked as updated and its address as valid, and the regional
                // assignment is recomputed before the error check, so these changes are persisted
                // only if SaveChanges runs.
                usr.Atualizado = true;
                usr.EnderecoInvalido = false;
                repUsuario.Update(usr);
                repUsuario.UpdateRegionalFor(usr);

                // Errors queued earlier, such as a missing residency institution, are returned
                // here and nothing is saved.
                if (UError.HasErrors()) {
                    return UMessage.SendErrors();
                } else {
                    repUsuario.SaveChanges();
                }

                //Bloco de codigo pra gerar anuidade no boleto
                AnuidadeDomain anuidadeDomain = unit.GetAnuidadeDomain();
                // The fee step uses the latest annual fee and its beneficiary for the current
                // calendar year. If there is no such beneficiary, no slip is generated.
                var _anuidade = anuidadeDomain.GetLastAnuidade();
                var benefTemp = _anuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);
                if (benefTemp != null) {
                    if (usr.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue)) {
                        // All is true on an empty collection, so a user with no annual fees at all
                        // qualifies. Any existing fee for the current year stops generation.
                        if (usr.Anuidades.All(x => x.Anuidade.AnoAnuidade != DateTime.Now.Year)) {

                            // The Any check above guarantees First finds an open relationship.
                            var associado = usr.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);

                            // Both branches make the same call and differ only in which
                            // relationship kinds qualify; each also needs ValidacaoGarnezo set to
                            // Sim.
                            if ((associado.AssociadoId == 2 || associado.AssociadoId == 3 || associado.AssociadoId == 4) && associado.ValidacaoGarnezo == ValidacaoGarnezo.Sim) {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, _anuidade.Id, usr.Id, (int)AplicacaoEnum.SistemaGarnezo, benefTemp.BeneficiarioBoletoId, true);
                            } else if (associado.IsAgregado && associado.ValidacaoGarnezo == ValidacaoGarnezo.Sim) {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, _anuidade.Id, usr.Id, (int)AplicacaoEnum.SistemaGarnezo, benefTemp.BeneficiarioBoletoId, true);
                            }
                        }
                    }
                }

                // This success message is returned whether or not a fee slip was generated.
                return UMessage.SendSuccess("Atualização do usuário salva com sucesso.");
            });
        }

        /// <summary>
        /// Follows the same flow as AtualizarDadosUsuario, with the differences noted below; its
        /// result strings are the same.
        /// </summary>
        public string AtualizarDadosUsuarioV2(AtualizacaoUserModel model) {
            return Execute("AtualizarDadosUsuarioV2", model, (Func<Business.UnitOfWork, string>)
            delegate (Business.UnitOfWork unit) {
                var repUsuario = unit.GetRepUsuario();
                var repTelefone = unit.GetRepTelefone();
                var repEmail = unit.GetRepEmail();
                var repEndereco = unit.GetRepEndereco();
                Usuario usuario = ServiceUtils.ConvertChilds<Usuario>(model.Usuario);
                Usuario usr = repUsuario.GetUsuarioById(usuario.Id);

                if (usuario.Login != usr.Login && repUsuario.GetUsuarioByLogin(usuario.Login) != null) {
                    return UMessage.SendMessage("Não foi possivel salvar as alterações pois já existe um usuário cadastrado com esse CPF.", UMessageType.Exception);
                }

                usr.Nome = usuario.Nome;
                // NomeCracha is copied here as well. Unlike the first version, there is no step
                // that updates the specialty on the open non-associate relationship.
                usr.NomeCracha = usuario.NomeCracha;
                usr.Rg = usuario.Rg;
                usr.DataNascimento = usuario.DataNascimento;
                usr.Sexo = usuario.Sexo;
                usr.EstadoCivil = usuario.EstadoCivil;
                usr.DataAlteracao = DateTime.Now;
                usr.Login = usuario.Login;

                if (!string.IsNullOrWhiteSpace(usuario.Senha)) {
                    string wsKey = UAppSettings.GetSetting("Keyword");
                    usr.Senha = Cripto.XoftEncode(usuario.Senha, wsKey);
                }

                if (RepUsuario.IsResidente(usr)) {
                    if (!model.HasInstituicao || model.Usuario.InstituicaoResidencia == null) {
                        model.Usuario.InstituicaoResidencia = new InstituicaoResidenciaModel();
                    }

                    InstituicaoResidencia instituicaoResidencia = usr.InstituicaoResidencia ?? new InstituicaoResidencia();
                    instituicaoResidencia.Nome = model.Usuario.InstituicaoResidencia.Nome;
                    instituicaoResidencia.Estado = model.Usuario.InstituicaoResidencia.Estado;
                    instituicaoResidencia.Cidade = model.Usuario.InstituicaoResidencia.Cidade;
                    bool instituicaoValida = true;

                    if (usr.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue)) {
                        if (string.IsNullOrWhiteSpace(instituicaoResidencia.Nome) ||
                        string.IsNullOrWhiteSpace(instituicaoResidencia.Estado) ||
                        string.IsNullOrWhiteSpace(instituicaoResidencia.Cidade)) {
                            UError.AddMessage("A instituição de residência é de preenchimento obrigatório.");
                            instituicaoValida = false;
                        }
                    }

                    if (instituicaoValida) {
                        usr.InstituicaoResidencia = instituicaoResidencia;
                    }
                }
                usr.Crm = model.HasCrm ? usuario.Crm : null;
                usr.CrmUf = model.HasCrm ? usuario.CrmUf : null;
                usr.Tego = model.HasTego ? usuario.Tego : null;

                if (usr.Telefones == null) { usr.Telefones = new List<Telefone>(); }
                if (usr.Enderecos == null) { usr.Enderecos = new List<Endereco>(); }
                if (usr.Emails == null) { usr.Emails = new List<Email>(); }

                usr.Emails.ToList().ForEach(c => repEmail.Delete(c));
                usr.Emails.Add(usuario.Emails.FirstOrDefault());

                foreach (var tel in usuario.Telefones.Where(x => x.Numero != null)) {
                    tel.Numero = tel.Numero.LimparTelefone();
                }

                if (model.HasTelResidencial) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Residencial).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Residencial));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Residencial)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Residencial).ToList().ForEach(b => repTelefone.Delete(b));
                }

                if (model.HasTelComercial) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Comercial).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Comercial));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Comercial)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Comercial).ToList().ForEach(b => repTelefone.Delete(b));
                }

                if (model.HasTelCelular) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Celular).ToList().ForEach(b => repTelefone.Delete(b));
                    usr.Telefones.Add(usuario.Telefones.First(x => x.Tipo == (int)EnumTipoTelefone.Celular));
                } else if (usr.Telefones.Any(x => x.Tipo == (int)EnumTipoTelefone.Celular)) {
                    usr.Telefones.Where(x => x.Tipo == (int)EnumTipoTelefone.Celular).ToList().ForEach(b => repTelefone.Delete(b));
                }

                // Unlike the first version, billing flags on stored addresses are not cleared
                // before the new residential address is added.
                usr.Enderecos.Where(x => x.Tipo == "Residencial").ToList().ForEach(e => repEndereco.Delete(e));
                usr.Enderecos.Add(usuario.Enderecos.First(x => x.Tipo == "Residencial"));

                if (model.HasEndComercial) {
                    usr.Enderecos.Where(x => x.Tipo == "Comercial").ToList().ForEach(e => repEndereco.Delete(e));
                    usr.Enderecos.Add(usuario.Enderecos.First(x => x.Tipo == "Comercial"));
                } else if (usr.Enderecos.Any(x => x.Tipo == "Comercial")) {
                    usr.Enderecos.Where(x => x.Tipo == "Comercial").ToList().ForEach(e => repEndereco.Delete(e));
                }

                // Only the invalid-address flag is reset here; Atualizado is left unchanged in
                // this version.
                usr.EnderecoInvalido = false;

                repUsuario.Update(usr);
                repUsuario.UpdateRegionalFor(usr);

                // As above, errors queued during validation are returned and SaveChanges is
                // skipped.
                if (UError.HasErrors()) {
                    return UMessage.SendErrors();
                } else {
                    repUsuario.SaveChanges();
                }

                //Bloco de codigo pra gerar anuidade no boleto
                AnuidadeDomain anuidadeDomain = unit.GetAnuidadeDomain();
                // The fee step runs only after a successful save and uses the same conditions as
                // in the first version.
                var _anuidade = anuidadeDomain.GetLastAnuidade();
                var benefTemp = _anuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year);
                if (benefTemp != null) {
                    if (usr.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue)) {
                        if (usr.Anuidades.All(x => x.Anuidade.AnoAnuidade != DateTime.Now.Year)) {

                            var associado = usr.RelUsuarioAssociado.First(x => !x.DataFim.HasValue);

                            if ((associado.AssociadoId == 2 || associado.AssociadoId == 3 || associado.AssociadoId == 4) && associado.ValidacaoGarnezo == ValidacaoGarnezo.Sim) {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, _anuidade.Id, usr.Id, (int)AplicacaoEnum.SistemaGarnezo, benefTemp.BeneficiarioBoletoId, true);
                            } else if (associado.IsAgregado && associado.ValidacaoGarnezo == ValidacaoGarnezo.Sim) {
                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, _anuidade.Id, usr.Id, (int)AplicacaoEnum.SistemaGarnezo, benefTemp.BeneficiarioBoletoId, true);
                            }
                        }
                    }
                }

                // The same success text is returned as in the first version.
                return UMessage.SendSuccess("Atualização do usuário salva com sucesso.");
            });
        }


        #endregion
    }
}
