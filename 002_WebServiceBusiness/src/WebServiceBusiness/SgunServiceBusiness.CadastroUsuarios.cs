/*
 * Registers and updates users and the records tied to them. It covers new users, data-update
 * signups that may link an association and generate anuidades, merging a duplicate user into a
 * kept one, profile edits that carry a changed login to related records, staff notes with
 * per-reader read flags, and social links. Every public method passes a name, a model and a lambda
 * to Execute; the lambda takes repositories from the unit it receives and answers through
 * UMessage. The create paths share one order: convert the model to a Usuario entity,
 * ValidateNewUser, SaveNewValidUser, check the shared UError state, set the category, then save.
 * Anuidade generation goes through GeraAnuidadeUsuario, which picks a year and calls
 * GenerateAnuidadeUnica.
 */
using System;

using System.Collections.Generic;

using System.Data.Entity;
using System.Linq;


using SgunModels.Models;

using Business;
using Business.Utils;

using Business.Repositories;

using Dapper;

using Data.Entities.Anuidade;
using Data.Entities;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Creates a user from an imported model, links them as associate or non-associate and
        /// optionally stores a profile image. On success the message list holds a text followed by
        /// the new user id.
        /// </summary>
        public string SaveUserImport(AssociacaoModel model, string path)
        {
            // Execute receives this copy, which carries only Usuario and the two relation objects.
            // Imagem and any other model data stay off it, while the lambda below still reads the
            // full model.
            var modelRet = new AssociacaoModel
            {
                Usuario = model.Usuario,
                RelUsuarioAssociado = model.RelUsuarioAssociado,
                RelNaoAssociado = model.RelNaoAssociado
            };

            // The operation is registered under the name "SaveUser", the same name that SaveUser
            // uses.
            return Execute("SaveUser", modelRet, unit =>
            {
                // ConvertChilds maps the incoming user model onto the data entity that the
                // repository validates and saves.
                var usuario = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model.Usuario);

                var repUsuario = unit.GetRepUsuario();

                // A true result from ValidateNewUser is treated as failure: the collected errors
                // are returned and nothing is saved.
                if (repUsuario.ValidateNewUser(usuario))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.SaveNewValidUser(usuario);

                // SaveNewValidUser can record problems in the shared UError state, so that state
                // is checked before any relation or image is attached.
                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }


                // One relation is expected. With RelNaoAssociado null the user becomes an
                // associate of RelUsuarioAssociado.Associado; with RelUsuarioAssociado null they
                // become a non-associate. If both relations are set, neither branch runs and no
                // category change is made.
                if (model.RelNaoAssociado == null)
                {
                    repUsuario.ChangeUsuarioToSocio(usuario, model.RelUsuarioAssociado.Associado.Id, false);
                }
                else if (model.RelUsuarioAssociado == null)
                {
                    repUsuario.ChangeUsuarioToNaoSocio(usuario, model.RelNaoAssociado.NaoAssociado.Id, model.RelNaoAssociado.Especialidade, false);
                }

                // The image is stored only when both a target path and an image are supplied. It
                // is tagged with the user's Id as it stands after SaveNewValidUser.
                if (!string.IsNullOrEmpty(path) && model.Imagem != null)
                {
                    model.Imagem.UsuarioId = usuario.Id;
                    SaveImagemPerfil(model.Imagem, path);
                }



                // A single SaveChanges on the user repository persists the category change made
                // above.
                repUsuario.SaveChanges();

                // The id is sent as the second string of the list so the caller can read it back.
                return UMessage.SendSuccess(new List<string> { "Dados do usuário salvos com sucesso.", usuario.Id.ToString() });

            });
        }

        /// <summary>
        /// Follows the same create-and-link sequence as SaveUserImport, with two differences.
        /// Execute receives the full model, and after saving, an associate is re-checked with
        /// IsAgregadoOrResidenteOrCorrespondente.
        /// </summary>
        public string SaveUser(AssociacaoModel model, string path)
        {
            var modelRet = new AssociacaoModel();

            modelRet.Usuario = model.Usuario;
            modelRet.RelUsuarioAssociado = model.RelUsuarioAssociado;
            modelRet.RelNaoAssociado = model.RelNaoAssociado;

            return Execute("SaveUser", model, unit =>
            {
                var usuario = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model.Usuario);

                var repUsuario = unit.GetRepUsuario();

                if (repUsuario.ValidateNewUser(usuario))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.SaveNewValidUser(usuario);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }


                // Uses the same selection as SaveUserImport: a null RelNaoAssociado means
                // associate, a null RelUsuarioAssociado means non-associate, and both set means no
                // change.
                if (model.RelNaoAssociado == null)
                {
                    repUsuario.ChangeUsuarioToSocio(usuario, model.RelUsuarioAssociado.Associado.Id, false);
                }
                else if (model.RelUsuarioAssociado == null)
                {
                    repUsuario.ChangeUsuarioToNaoSocio(usuario, model.RelNaoAssociado.NaoAssociado.Id, model.RelNaoAssociado.Especialidade, false);
                }

                if (!string.IsNullOrEmpty(path) && model.Imagem != null)
                {
                    model.Imagem.UsuarioId = usuario.Id;
                    SaveImagemPerfil(model.Imagem, path);
                }

                // Saving happens before the associate check below, so that check runs after the
                // new relation has been persisted.
                repUsuario.SaveChanges();

                // Only associates get the check; the non-associate path skips it.
                if (model.RelUsuarioAssociado != null)
                {
                    repUsuario.IsAgregadoOrResidenteOrCorrespondente(model.RelUsuarioAssociado.Associado.Id, false);
                }

                return UMessage.SendSuccess(new List<string> { "Usuário cadastrado com sucesso!", usuario.Id.ToString() });

            });
        }

        /// <summary>
        /// Reads the key from the app setting named by nameKeyword, which defaults to "Keyword".
        /// The text and key go to Cripto.XoftDecode, and its result is returned unchanged.
        /// </summary>
        private string Decode(string encryptedText, string nameKeyword = "Keyword")
        {
            var keyword = UAppSettings.GetSetting(nameKeyword);

            return Cripto.XoftDecode(encryptedText, keyword);
        }

        /// <summary>
        /// Shortcut that generates the anuidade for the current calendar year, taken from
        /// DateTime.Today.
        /// </summary>
        private void GeraAnuidadeUsuario(UnitOfWork unit, Data.Entities.Usuario user, string atendente = null, string hash = "")
        {
            GeraAnuidadeUsuario(unit, user, DateTime.Today.Year, atendente, hash);
        }

        /// <summary>
        /// Fills a GeraAnuidadeModel for the given user and year and hands it to
        /// GenerateAnuidadeUnica. The Anuidade for that year is used when one exists. Otherwise the
        /// one with the highest AnoAnuidade is taken, so a request for year Y+1 before that year is
        /// registered falls back to the latest registered year.
        /// </summary>
        private void GeraAnuidadeUsuario(UnitOfWork unit, Data.Entities.Usuario user, int ano, string atendente = null, string hash = "")
        {
            GeraAnuidadeModel geraAnuidade = new GeraAnuidadeModel();

            var repAnuidade = unit.GetRepAnuidade();

            // The year filter runs twice, once for Any and once for First. The fallback's First
            // needs at least one Anuidade row to exist.
            geraAnuidade.AnuidadeId = repAnuidade.Where(x => x.AnoAnuidade == ano).Any() ?
                repAnuidade.First(x => x.AnoAnuidade == ano).Id :
                repAnuidade.GetAll().OrderByDescending(x => x.AnoAnuidade).First().Id;
            // Generation is skipped when the chosen Id is not positive.
            if (geraAnuidade.AnuidadeId > 0)
            {
                var repBeneficiarios = unit.GetRepBeneficiariosBoletoAnuidade();
                // The application id is fixed at 1 for every anuidade generated through this
                // helper.
                geraAnuidade.AplicacaoId = 1;

                // The first beneficiary listed for the chosen anuidade is used, so that list must
                // not be empty.
                geraAnuidade.BeneficiarioBoletoId = repBeneficiarios.GetListBeneficiariosBoletoByAnuidadeId(geraAnuidade.AnuidadeId).First().BeneficiarioBoletoId;

                geraAnuidade.UsuarioId = user.Id;

                // atendente carries the caller's CodigoAtendente and may be null.
                geraAnuidade.Atendente = atendente;

                // atribui o hash de compra caso tenha vindo do pagseguro
                geraAnuidade.HashPagseguro = hash;

                GenerateAnuidadeUnica(geraAnuidade);
            }
        }

        /// <summary>
        /// Saves a user from a data-update form and sets their category. It copies answers from a
        /// matching service record, stamps the signup origin, and for update categories that
        /// mention "medico" links an association and generates anuidades. The result is a message
        /// plus the user id.
        /// </summary>
        public string SaveUserAtualizacao(AtualizacaoUserModel model)
        {
            return Execute("SaveUserAtualizacao", model, unit =>
            {
                // The whole flat AtualizacaoUserModel is converted, so its fields map directly
                // onto the Usuario entity.
                var usuario = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model);


                var repUsuario = unit.GetRepUsuario();
                var repAssocicado = unit.GetRepRelAssociados();
                var repBeneficiarios = unit.GetRepBeneficiariosBoletoAnuidade();

                if (repUsuario.ValidateNewUser(usuario))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.SaveNewValidUser(usuario);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }


                // An id of 0 means "not chosen". NaoAssociadoId 0 makes the user an associate of
                // AssociadoId; otherwise AssociadoId 0 makes them a non-associate with the given
                // Especialidade. When both ids are non-zero, neither call runs.
                if (model.NaoAssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToSocio(usuario, model.AssociadoId, false);
                }
                else if (model.AssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToNaoSocio(usuario, model.NaoAssociadoId, model.Especialidade, false);
                }

                var mensSuccess = "Dados do usuário salvos com sucesso.";


                // When an attendance code is given and matches a service record, the OMS-related
                // answers captured there are copied onto the user before saving. No match leaves
                // the user's fields as converted.
                if (!string.IsNullOrEmpty(model.CodigoAtendente))
                {
                    var repUsuarioAtendimento = unit.GetRepUsuarioEmAtendimento();
                    var atendimento = repUsuarioAtendimento.GetUsuarioEmAtendimentoByCodigo(model.CodigoAtendente);

                    if (atendimento != null)
                    {
                        usuario.DeclaracaoImpostoRendaOMS = atendimento.DeclaracaoImpostoRendaOMS;
                        usuario.CartaConselhoOMS = atendimento.CartaConselhoOMS;
                        usuario.URLCartaConselhoOMS = atendimento.URLCartaConselhoOMS;
                        usuario.NaoCartaConselhoOMS = atendimento.NaoCartaConselhoOMS;
                        usuario.SolicitacaoCartaConselhoOMS = atendimento.SolicitacaoCartaConselhoOMS;
                        usuario.CpfOMS = atendimento.CpfOMS;
                        usuario.TegoOMS = atendimento.TegoOMS;
                    }
                }

                // INICIANDO SALVAR CadastroOrigem do usuário
                if (model.CodigoAtendente == "ANUID-MOB")
                {
                    // CodigoAtendente is tested before Origem, so a mobile or PWA code wins over
                    // any Origem value. For example, code "ANUID-PWA" with Origem "SOCIO" gives 9
                    // and "Aplicativo". When nothing matches, the origin fields keep what the
                    // conversion set.
                    usuario.CadastroOrigemCod = 9;
                    usuario.CadastroOrigemOutros = "Aplicativo";

                }else if (model.CodigoAtendente == "ANUID-PWA")
                {
                    usuario.CadastroOrigemCod = 9;
                    usuario.CadastroOrigemOutros = "Aplicativo";

                }else if (model.Origem == "SOCIO")
                {
                    usuario.CadastroOrigemCod = 4;
                    usuario.CadastroOrigemOutros = "Site institucional";

                }else if (model.Origem == "ANUID-PORTAL")
                {
                    usuario.CadastroOrigemCod = 6;
                    usuario.CadastroOrigemOutros = "Portal";
                }
                // FIM SALVAR CadastroOrigem do usuário


                repUsuario.SaveChanges();


                // Only users whose update-category description, lowercased, contains the substring
                // "medico" get the association and the anuidades. This runs after SaveChanges, so
                // the user row is already stored.
                if (usuario.CategoriaAtualizacao.Descricao.ToLower().Contains("medico"))
                {
                    // The association record with Id 384 is fetched and linked to the user through
                    // CreateRelAssociado.
                    var paraIncorporacao = repAssocicado.GetById(384);

                    repAssocicado.CreateRelAssociado(usuario.Id, paraIncorporacao);

                    if (usuario.RelUsuarioAssociado != null)
                    {
                        // The first association in the user's collection is the one passed to the
                        // category check.
                        repUsuario.IsAgregadoOrResidenteOrCorrespondente(usuario.RelUsuarioAssociado.FirstOrDefault().Associado.Id);
                    }

                    mensSuccess += " Ao associar-se a Anuidade de " + DateTime.Now.Year;
                    // From month 9 onward the message also names next year's anuidade. For
                    // example, in month 10 of year Y the text names Y and Y+1, matching the second
                    // generation call below.
                    if (DateTime.Now.Month >= 9)
                    {
                        mensSuccess += " e anuidade de " + (DateTime.Now.Year + 1);
                    }
                    mensSuccess += " se tornam disponíveis no menu \"Minhas anuidades\", basta clicar em pagar e escolher a forma de pagamento. Em caso de dúvida entre em contato com a secretaria.";

                    // The current-year anuidade is generated first. The attendance code and
                    // payment hash are forwarded so the generated record carries them.
                    GeraAnuidadeUsuario(unit, usuario, model.CodigoAtendente, model.HashPagseguro);

                    // This uses the same month-9 threshold as the message, so the text and the
                    // generated anuidades agree.
                    if (DateTime.Now.Month >= 9)
                        GeraAnuidadeUsuario(unit, usuario, DateTime.Now.Year + 1, model.CodigoAtendente, model.HashPagseguro);
                }

                return UMessage.SendSuccess(new List<string> { mensSuccess, usuario.Id.ToString() });
            });
        }

        /// <summary>
        /// Lists a user's event inscriptions and anuidades that have a charge, each with the
        /// charge's status as an int, for the data-adjustment view. An unknown id adds an error
        /// message and returns it.
        /// </summary>
        public string GetUsuarioAjusteDeDadosById(int model)
        {
            return Execute("GetUsuarioAjusteDeDadosById", model, unit =>
            {
                string retorno = "";

                var repInscricao = unit.GetRepInscricao();
                var repCobranca = unit.GetRepCobranca();

                var usuario = unit.GetRepUsuario().GetUsuarioById(model);


                if (usuario == null)
                {
                    UError.AddMessage("Usuário não encontrado no SGUn.");
                    return UMessage.SendErrors();
                }

                UsuarioAjusteDeDadosModel modelRetorno = new UsuarioAjusteDeDadosModel();

                // Inscriptions are looked up by the user's Login, not by Id. Those without a
                // TokenCobranca, or whose token finds no charge, are left out.
                foreach (var inscricao in repInscricao.GetInscricaoByUsuario(usuario.Login))
                {
                    if (!string.IsNullOrEmpty(inscricao.TokenCobranca))
                    {
                        var cobranca = repCobranca.GetCobrancaByTokenCobranca(inscricao.TokenCobranca);

                        if (cobranca != null)
                        {
                            modelRetorno.Inscricoes.Add(
                            new AjusteDeDadosModel
                            {
                                Id = inscricao.Id,
                                Nome = inscricao.Evento.Descricao,
                                StatusCobranca = (int)cobranca.StatusCobranca
                            });
                        }
                    }
                }

                // Anuidades without a Cobranca are skipped. For the rest, the charge is reloaded
                // by its token so the status comes from the charge repository.
                foreach (var anuidade in usuario.Anuidades)
                {
                    if (anuidade.Cobranca != null)
                    {
                        var cobranca = repCobranca.GetCobrancaByTokenCobranca(anuidade.Cobranca.TokenCobranca);

                        if (cobranca != null)
                        {
                            modelRetorno.Anuidades.Add(
                            new AjusteDeDadosModel
                            {
                                Id = anuidade.Id,
                                Nome = anuidade.Anuidade.Descricao,
                                StatusCobranca = (int)cobranca.StatusCobranca
                            });
                        }
                    }
                }



                // The success payload is built first and then discarded if anything along the way
                // left errors in UError.
                retorno = UMessage.SendSuccess(modelRetorno);


                if (UError.HasErrors())
                {
                    return (UMessage.SendErrors());
                }
                else
                {
                    return retorno;
                }
            });
        }

        /// <summary>
        /// Merges UsuarioIdIncorrect into UsuarioId. The kept user's own inscriptions and anuidades
        /// not listed in the model are deleted with their charges cancelled. The listed records of
        /// the other user are moved onto the kept user, and the other user is then deleted.
        /// </summary>
        public string SaveAjusteDeDadosUsuario(SaveUsuarioAjusteDeDadosModel model)
        {
            return Execute("SaveAjusteDeDadosUsuario", model, unit =>
            {
                var repUsuario = unit.GetRepUsuario();
                var repCobranca = unit.GetRepCobranca();
                var repInscricao = unit.GetRepInscricao();
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();

                var eventoDomain = unit.GetEventoDomain();
                var anuidadeDomain = unit.GetAnuidadeDomain();

                var user = repUsuario.GetUsuarioById(model.UsuarioId);
                var userIncorrect = repUsuario.GetUsuarioById(model.UsuarioIdIncorrect);

                // Both users must exist; otherwise nothing is changed.
                if (user == null || userIncorrect == null)
                {
                    UError.AddMessage("Para realização dessa operação é necessário a seleção de usuários inválidos");
                    return UMessage.SendErrors();
                }

                //Anula todas as inscrioes do user que não vieram do parametro Inscricoes e cancela o cobranca, 
                //como esse método pode retornar erro ao processar o pagamento dos satus compensados é necessario retirar da lista.

                repInscricao.Where(x => x.UsuarioEvento.LoginUsuario == user.Login && !model.Inscricoes.Contains(x.Id)).ToList()
                    .ForEach(i =>
                    {
                        // model.Inscricoes holds the ids to keep. For example, a kept user with
                        // inscriptions 5, 6 and 7 and Inscricoes [5] has 6 and 7 deleted and their
                        // charges cancelled. Matching is by login, so this runs before any record
                        // of the other user is moved over and given that login.
                        eventoDomain.DeleteInscricaoAndCancelCobranca(i.Id, "Cobrança cancelada automáticamente devido a exclusão do usuário.");
                    });

                // The same keep-list rule applies to anuidades: any of the kept user's anuidades
                // whose Id is missing from model.Anuidades is deleted and its charge cancelled.
                user.Anuidades.Where(x => !model.Anuidades.Contains(x.Id)).ToList()
                    .ForEach(a =>
                    {
                        anuidadeDomain.DeleteAnuidadeAndCancelCobranca(repAnuidadeGerada.GetAnuidadeGeradaById(a.Id), "Cobrança cancelada automáticamente devido a exclusão do usuário.");
                    });

                // Each listed inscription of the other user is rewritten to the kept user's login
                // and name. Its charge's payer is rewritten too when a charge exists for the
                // token. GetInscricaoById must return a record for every listed id, since the
                // result is used directly.
                foreach (var idIns in model.InscricoesUserIncorrect)
                {
                    var ins = repInscricao.GetInscricaoById(idIns);
                    ins.UsuarioEvento.LoginUsuario = user.Login;
                    ins.UsuarioEvento.Nome = user.Nome;

                    repInscricao.Update(ins);

                    var cobranca = repCobranca.GetCobrancaByTokenCobranca(ins.TokenCobranca);
                    if (cobranca != null)
                    {
                        cobranca.UsuarioCobranca.LoginUsuario = user.Login;
                        cobranca.UsuarioCobranca.Nome = user.Nome;

                        repCobranca.Update(cobranca);
                    }
                }

                // Inscriptions and charges are saved before the anuidades are moved.
                repInscricao.SaveChanges();
                repCobranca.SaveChanges();

                // Moved anuidades get both the foreign key and the navigation property set to the
                // kept user. The charge payer's login is updated only when the anuidade has a
                // charge with a payer.
                foreach (var idAnuid in model.AnuidadesUserIncorrect)
                {
                    var anuidade = repAnuidadeGerada.GetAnuidadeGeradaById(idAnuid);
                    anuidade.UsuarioId = user.Id;
                    anuidade.Usuario = user;
                    if (anuidade.Cobranca?.UsuarioCobranca != null)
                    {
                        anuidade.Cobranca.UsuarioCobranca.LoginUsuario = user.Login;
                    }

                    repAnuidadeGerada.Update(anuidade);
                }

                repAnuidadeGerada.SaveChanges();

                // All moves are saved before this call, so the moved records already point at the
                // kept user when DeleteUsuario runs.
                DeleteUsuario(userIncorrect.Id); // Removendo o usuario 

                repUsuario.Update(user);
                repUsuario.SaveChanges();

                if (UError.HasErrors())
                {
                    return (UMessage.SendErrors());
                }
                else
                {
                    return UMessage.SendSuccess("Usuário ajustado com sucesso!");
                }
            });
        }

        /// <summary>
        /// Variant of SaveUserAtualizacao used for event inscription. An attendance code must
        /// belong to a history entry whose category is 1. Matched records are closed, and an
        /// activity log entry is written after the user is saved.
        /// </summary>
        public string SaveUserAtualizacaoForInscricao(AtualizacaoUserModel model)
        {
            return Execute("SaveUserAtualizacaoForInscricao", model, unit =>
            {
                var usuario = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model);


                var repUsuario = unit.GetRepUsuario();
                var repAssocicado = unit.GetRepRelAssociados();
                var repBeneficiarios = unit.GetRepBeneficiariosBoletoAnuidade();
                var repAtividadeLog = unit.GetRepAtividadeLog();

                // These are set only when an open service record and its history entry were both
                // found and closed. atendimentoId then holds that record's Id for the log.
                bool inserirNoLog = false;
                int atendimentoId = 0;

                if (repUsuario.ValidateNewUser(usuario))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.SaveNewValidUser(usuario);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }


                if (model.NaoAssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToSocio(usuario, model.AssociadoId, false);
                }
                else if (model.AssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToNaoSocio(usuario, model.NaoAssociadoId, model.Especialidade, false);
                }

                var mensSuccess = "Dados do usuário salvos com sucesso.";


                if (!string.IsNullOrEmpty(model.CodigoAtendente))
                {
                    var repUsuarioAtendimento = unit.GetRepUsuarioEmAtendimento();
                    var repUsuarioAtendimentoHistorico = unit.GetRepUsuarioAtendimentoHistorico();
                    var atendimento = repUsuarioAtendimento.GetUsuarioEmAtendimentoByCodigo(model.CodigoAtendente);
                    var historico = repUsuarioAtendimentoHistorico.GetUsuarioEmAtendimentoByCodigo(model.CodigoAtendente);

                    // There are three cases. When both records are found, they are closed and the
                    // OMS data is copied. When only the history entry is found, just the category
                    // is checked. When there is no history entry, nothing happens. Any category
                    // other than 1 throws, which ends the method before anything is saved.
                    if (atendimento != null && historico != null)
                    {
                        if (historico.CategoriaAtendimentoId != 1)
                        {
                            throw new Exception("Usuario não é um médico!");
                        }
                        else
                        {
                            // Closing sets DataFim on the open record and on its history entry,
                            // and both are queued for update.
                            atendimento.DataFim = DateTime.Now;
                            historico.DataFim = DateTime.Now;

                            repUsuarioAtendimento.Update(atendimento);
                            repUsuarioAtendimentoHistorico.Update(historico);

                            usuario.DeclaracaoImpostoRendaOMS = atendimento.DeclaracaoImpostoRendaOMS;
                            usuario.CartaConselhoOMS = atendimento.CartaConselhoOMS;
                            usuario.URLCartaConselhoOMS = atendimento.URLCartaConselhoOMS;
                            usuario.NaoCartaConselhoOMS = atendimento.NaoCartaConselhoOMS;
                            usuario.SolicitacaoCartaConselhoOMS = atendimento.SolicitacaoCartaConselhoOMS;
                            usuario.CpfOMS = atendimento.CpfOMS;
                            usuario.TegoOMS = atendimento.TegoOMS;

                            inserirNoLog = true;
                            atendimentoId = atendimento.Id;
                        }
                    }
                    else if (atendimento == null && historico != null)
                    {
                        if (historico.CategoriaAtendimentoId != 1)
                        {
                            throw new Exception("Usuario não é um médico!");
                        }
                    }
                }

                // INICIANDO SALVAR CadastroOrigem do usuário
                if (model.CodigoAtendente == "ANUID-MOB")
                {
                    usuario.CadastroOrigemCod = 9;
                    usuario.CadastroOrigemOutros = "Aplicativo";

                }
                else if (model.CodigoAtendente == "ANUID-PWA")
                {
                    usuario.CadastroOrigemCod = 9;
                    usuario.CadastroOrigemOutros = "Aplicativo";

                }
                else if (model.Origem == "SOCIO")
                {
                    usuario.CadastroOrigemCod = 4;
                    usuario.CadastroOrigemOutros = "Site institucional";

                }
                else if (model.Origem == "ANUID-PORTAL")
                {
                    usuario.CadastroOrigemCod = 6;
                    usuario.CadastroOrigemOutros = "Portal";
                }
                // FIM SALVAR CadastroOrigem do usuário

                repUsuario.SaveChanges();

                // The log is written after SaveChanges and receives the saved user's Id together
                // with the closed record's Id.
                if (inserirNoLog)
                {
                    repAtividadeLog.AtualizarCadastro(usuario.Id, atendimentoId);
                }


                // Runs the same association and anuidade generation as SaveUserAtualizacao; only
                // the wording of the message differs.
                if (usuario.CategoriaAtualizacao.Descricao.ToLower().Contains("medico"))
                {
                    var paraIncorporacao = repAssocicado.GetById(384);

                    repAssocicado.CreateRelAssociado(usuario.Id, paraIncorporacao);

                    if (usuario.RelUsuarioAssociado != null)
                    {
                        repUsuario.IsAgregadoOrResidenteOrCorrespondente(usuario.RelUsuarioAssociado.FirstOrDefault().Associado.Id);
                    }

                    mensSuccess += " Ao associar-se e se tornar adimplente a Anuidade de " + DateTime.Now.Year;
                    if (DateTime.Now.Month >= 9)
                    {
                        mensSuccess += " e anuidade de " + (DateTime.Now.Year + 1);
                    }
                    mensSuccess += " se tornam disponíveis no menu \"Minhas anuidades\", basta clicar em pagar e escolher a forma de pagamento. Em caso de dúvida entre em contato com a secretaria.";

                    GeraAnuidadeUsuario(unit, usuario, model.CodigoAtendente, model.HashPagseguro);

                    if (DateTime.Now.Month >= 9)
                        GeraAnuidadeUsuario(unit, usuario, DateTime.Now.Year + 1, model.CodigoAtendente, model.HashPagseguro);
                }

                return UMessage.SendSuccess(new List<string> { mensSuccess, usuario.Id.ToString() });
            });
        }

        /// <summary>
        /// Lighter variant of SaveUserAtualizacaoForInscricao. It performs the same user save,
        /// category choice and attendance-code checks, but does not link an association or generate
        /// anuidades, and it writes the activity log without an attendance id.
        /// </summary>
        public string SaveUserAtualizacaoSimplesForInscricao(AtualizacaoUserModel model)
        {
            return Execute("SaveUserAtualizacaoSimplesForInscricao", model, unit =>
            {
                var usuario = ServiceUtils.ConvertChilds<Data.Entities.Usuario>(model);


                var repUsuario = unit.GetRepUsuario();
                var repAssocicado = unit.GetRepRelAssociados();

                if (repUsuario.ValidateNewUser(usuario))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.SaveNewValidUser(usuario);

                if (UError.HasErrors())
                {
                    return UMessage.SendErrors();
                }


                if (model.NaoAssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToSocio(usuario, model.AssociadoId, false);
                }
                else if (model.AssociadoId == 0)
                {
                    repUsuario.ChangeUsuarioToNaoSocio(usuario, model.NaoAssociadoId, model.Especialidade, false);
                }

                var mensSuccess = "Dados do usuário salvos com sucesso.";


                if (!string.IsNullOrEmpty(model.CodigoAtendente))
                {
                    var repUsuarioAtendimento = unit.GetRepUsuarioEmAtendimento();
                    var repUsuarioAtendimentoHistorico = unit.GetRepUsuarioAtendimentoHistorico();
                    var atendimento = repUsuarioAtendimento.GetUsuarioEmAtendimentoByCodigo(model.CodigoAtendente);
                    var historico = repUsuarioAtendimentoHistorico.GetUsuarioEmAtendimentoByCodigo(model.CodigoAtendente);

                    if (atendimento != null && historico != null)
                    {
                        if (historico.CategoriaAtendimentoId != 1)
                        {
                            throw new Exception("Usuario não é um médico!");
                        }
                        else
                        {
                            var repAtividaLog = unit.GetRepAtividadeLog();

                            atendimento.DataFim = DateTime.Now;
                            historico.DataFim = DateTime.Now;

                            // Here the log call comes before SaveChanges and takes only the user
                            // id.
                            repAtividaLog.AtualizarCadastro(usuario.Id);

                            repUsuarioAtendimento.Update(atendimento);
                            repUsuarioAtendimentoHistorico.Update(historico);

                            usuario.DeclaracaoImpostoRendaOMS = atendimento.DeclaracaoImpostoRendaOMS;
                            usuario.CartaConselhoOMS = atendimento.CartaConselhoOMS;
                            usuario.URLCartaConselhoOMS = atendimento.URLCartaConselhoOMS;
                            usuario.NaoCartaConselhoOMS = atendimento.NaoCartaConselhoOMS;
                            usuario.SolicitacaoCartaConselhoOMS = atendimento.SolicitacaoCartaConselhoOMS;
                            usuario.CpfOMS = atendimento.CpfOMS;
                            usuario.TegoOMS = atendimento.TegoOMS;
                        }
                    }
                    else if (atendimento == null && historico != null)
                    {
                        if (historico.CategoriaAtendimentoId != 1)
                        {
                            throw new Exception("Usuario não é um médico!");
                        }
                    }
                }

                // INICIANDO SALVAR CadastroOrigem do usuário
                if (model.CodigoAtendente == "ANUID-MOB")
                {
                    // Only the "ANUID-MOB" code is mapped in this method; any other code falls
                    // through to the Origem checks.
                    usuario.CadastroOrigemCod = 9;
                    usuario.CadastroOrigemOutros = "Aplicativo";
                }
                else if (model.Origem == "SOCIO")
                {
                    usuario.CadastroOrigemCod = 4;
                    usuario.CadastroOrigemOutros = "Site institucional";
                }
                else if (model.Origem == "ANUID-PORTAL")
                {
                    usuario.CadastroOrigemCod = 6;
                    usuario.CadastroOrigemOutros = "Portal";
                }
                // FIM SALVAR CadastroOrigem do usuário

                repUsuario.SaveChanges();




                // mensSuccess is never extended here, so the reply is the base text plus the user
                // id.
                return UMessage.SendSuccess(new List<string> { mensSuccess, usuario.Id.ToString() });
            });
        }

        /// <summary>
        /// Updates a user's profile from an edit form. A changed login is carried to event, charge
        /// and coupon records, and the user may move between associate categories when the CRM
        /// state changes.
        /// </summary>
        public string UpdateUser(UsuarioUpdateModel model)
        {
            return Execute("UpdateUser", model, unit =>
            {

                var repUsuario = unit.GetRepUsuario();
                var repAssocicado = unit.GetRepRelAssociados();

                var user = repUsuario.GetUsuarioById(model.Id);

                // The posted Login must match the stored one. A mismatch or an unknown id returns
                // a success-typed message carrying -1 in place of an id.
                if (user == null || user.Login != model.Login)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }

                // A new login is applied only when it is non-blank and different from the current
                // one, and it must not already belong to another user.
                if (!string.IsNullOrWhiteSpace(model.NovoLogin) && model.NovoLogin != user.Login)
                {
                    if (repUsuario.GetUsuarioByLogin(model.NovoLogin) != null)
                    {
                        return UMessage.SendMessage("Não foi possivel salvar as alterações pois já existe um usuário cadastrado com esse CPF.", UMessageType.Error);
                    }

                    var repUsuarioEvento = unit.GetRepUsuarioEvento();

                    var repUsuarioCobranca = unit.GetRepUsuarioCobranca();

                    var repDestinatarioCupom = unit.GetRepDestinatarioCupom();

                    // The old login is kept because the related records are found by it.
                    var oldLogin = user.Login;

                    user.Login = model.NovoLogin;

                    // E o novo login não é null e válido, atualiza ele, caso contrário, pega o antigo.
                    var loginAtualizado = string.IsNullOrEmpty(model.NovoLogin) 
                        ? oldLogin  
                        : user.Login;

                    //Atualiza nos Usuarios Eventos
                    repUsuarioEvento.GetUsuarioEventoByLogin(oldLogin).ForEach(x =>
                    {
                        // Event registrations take the Nome and NomeCracha the user has at this
                        // point. The model's new names are only applied further down, so these
                        // records get the stored names.
                        x.NomeCracha = user.NomeCracha;
                        x.Nome = user.Nome;

                        x.LoginUsuario = loginAtualizado;

                        repUsuarioEvento.Update(x);
                    });

                    //Atualiza nos Usuarios de Cobranca
                    repUsuarioCobranca.Where(x => x.LoginUsuario == oldLogin).ToList().ForEach(x =>
                    {
                        // Charge payers follow the same rule: the name copied is the user's stored
                        // name at this point.
                        x.Nome = user.Nome;

                        x.LoginUsuario = loginAtualizado;

                        repUsuarioCobranca.Update(x);
                    });

                    //Atualizar em Destinatario Cupom
                    repDestinatarioCupom.Where(x => x.LoginUsuario == oldLogin).ToList().ForEach(x =>
                    {
                        x.LoginUsuario = loginAtualizado;

                        repDestinatarioCupom.Update(x);
                    });
                }

                user.Nome = model.Nome;
                user.NomeCracha = model.NomeCracha;
                user.Rg = model.Rg;

                user.Crm = model.Crm;
                // When the CRM state changes, the category rule is re-run. The new state is
                // written first so that CorrigeCategoriaSocioResidente sees it.
                if (user.CrmUf != model.CrmUf)
                {
                    user.CrmUf = model.CrmUf;
                    /*
                     * Caso o CrmUF do user do banco seja diferente da model, ele atualiza para a nova UF:
                     *      -Caso o user tenha uma categoria associada na tabela RelUsuarioAssociado sem a DataFim e nas regras para suporte 
                             de categoria de sócio e residente o estado do user em questão esteja em suporte, realiza troca de residente 
                             para sócio ou vice versa de acordo com as regras.
                     */
                    if (user.RelUsuarioAssociado != null)
                    {
                        if (user.RelUsuarioAssociado.Any(x => !x.DataFim.HasValue))
                        {
                            // The open association (no DataFim) is the one evaluated. If the rule
                            // returns a different category, that association is closed now and a
                            // new open one with the returned category is added, so both stay in
                            // the history.
                            var userAssocicado = user.RelUsuarioAssociado.FirstOrDefault(x => !x.DataFim.HasValue);

                            if(userAssocicado.AssociadoId != repUsuario.CorrigeCategoriaSocioResidente(user, userAssocicado.AssociadoId))
                            {
                                userAssocicado.DataFim = DateTime.Now;
                                repAssocicado.Update(userAssocicado);
                                
                                user.RelUsuarioAssociado.Add(new Data.Entities.RelUsuarioAssociado { AssociadoId = repUsuario.CorrigeCategoriaSocioResidente(user, userAssocicado.AssociadoId), DataIni = DateTime.Now, UsuarioId = user.Id});
                                // This save on the association repository happens before
                                // ValidateUpdateUser runs below.
                                repAssocicado.SaveChanges();
                            }

                        }
                    }
                }
                else
                {
                    user.CrmUf = model.CrmUf;
                }

                user.Pis = model.Pis;
                user.Categoria = model.Categoria;
                // A Regional of 0 is treated as not sent and leaves the stored value.
                if (model.Regional != 0) user.Regional = model.Regional;
                user.Tego = model.Tego;
                user.EstadoCivil = model.EstadoCivil;
                // With a Login exactly 14 characters long, the birth date is set to the current
                // moment instead of the posted value.
                if (user.Login.Length == 14)
                    user.DataNascimento = DateTime.Now;
                else
                    user.DataNascimento = model.DataNascimento;
                user.Sexo = model.Sexo;
                user.IsAdmin = model.IsAdmin;
                user.IsInativo = model.IsInativo;
                user.SecretariaEmail = model.SecretariaEmail;
                user.SecretariaNome = model.SecretariaNome;
                user.DataAlteracao = DateTime.Now;
                user.Atualizado = true;
                user.Falecido = model.Falecido;
                user.DataFalecido = model.DataFalecido;
                user.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                user.DataAlteracao = DateTime.Now;

                // Validation runs on the fully updated entity; a true result returns the errors
                // before Update is called.
                if (repUsuario.ValidateUpdateUser(user))
                {
                    return UMessage.SendErrors();
                }

                repUsuario.Update(user);
                // UpdateRegionalFor runs after Update, on the user already carrying the new
                // Regional.
                repUsuario.UpdateRegionalFor(user);
                repUsuario.SaveChanges();

                return UMessage.SendSuccess(new List<string> { "Dados do usuário salvos com sucesso.", user.Id.ToString() });
            });
        }

        /// <summary>
        /// Adds or edits a staff note. Editing resets every reader's read flag, so the note counts
        /// as unread again.
        /// </summary>
        public string SaveObservacao(UsuarioObservacaoModel model)
        {
            return Execute("SaveObservacao", model, unit =>
            {

                var repUsuarioObservacao = unit.GetRepUsuarioObservacao();
                var repObservacoesLidas = unit.GetRepObservacoesLidas();
                // The model Id picks the mode: an existing note is edited, otherwise a new one is
                // added for model.UsuarioId.
                var usuarioObs = repUsuarioObservacao.GetById(model.Id);
                var msgLog = "";

                if (!string.IsNullOrEmpty(model.Observacao))
                {
                    if (usuarioObs != null)
                    {
                        usuarioObs.Observacao = model.Observacao;
                        usuarioObs.DataAlteracao = DateTime.Now;
                        repUsuarioObservacao.Update(usuarioObs);

                        var listObservacoesLidas = repObservacoesLidas.GetByIdObs(usuarioObs.Id);

                        listObservacoesLidas.ForEach(x => x.IsObservacaoLida = false);

                        msgLog = "alterada";
                    }
                    else
                    {
                        repUsuarioObservacao.Add(new Data.Entities.UsuarioObservacao
                        {
                            UsuarioId = model.UsuarioId,
                            Observacao = model.Observacao,
                            DataCadastro = model.DataCadastro,
                            UsuarioCadastroId = model.UsuarioCadastroId,
                            DataAlteracao = DateTime.Now
                        });

                        msgLog = "salva";
                    }

                    repUsuarioObservacao.SaveChanges();

                    return UMessage.SendSuccess(new List<string> { "Observação " + msgLog + " com sucesso." });
                }
                else
                {
                    // An empty note is answered with a success-typed message carrying the
                    // requirement text, and nothing is saved.
                    return UMessage.SendSuccess(new List<string> { "Observacao é obrigatório" });

                }
            });
        }

        /// <summary>
        /// Marks each listed note as read by the logged-in user, creating the read record on first
        /// read. A record whose flag was reset by an edit is flipped back to true. Already-read
        /// notes are left alone, and all changes are saved once at the end.
        /// </summary>
        public string SaveObservacoesLidas(ObservacoesLidasModel model)
        {
            return Execute("SaveObservacoesLidas", model, unit =>
            {
                var repObservacoesLidas = unit.GetRepObservacoesLidas();

                foreach (var ObsModel in model.ListObservacoes)
                {
                    var observacaoLida = repObservacoesLidas.GetFirstObsLida(ObsModel.Id, model.UserLogadoId);

                    if (observacaoLida == null)
                    {
                        repObservacoesLidas.Add(new Data.Entities.ObservacaoLida
                        {
                            IsObservacaoLida = true,
                            ObservacaoId = ObsModel.Id,
                            UsuarioLeuId = model.UserLogadoId,
                            DataCadastro = DateTime.Now
                        });
                    }
                    else if (!observacaoLida.IsObservacaoLida)
                    {
                        observacaoLida.IsObservacaoLida = true;
                        repObservacoesLidas.Update(observacaoLida);
                    }
                }

                repObservacoesLidas.SaveChanges();

                return UMessage.SendSuccess(new List<string> { "Observação com sucesso." });
            });
        }

        /// <summary>
        /// Returns every note from the repository, converted to models.
        /// </summary>
        public List<UsuarioObservacaoModel> GetListObservacoes()
        {
            return Execute("GetListObservacoes", null, unit =>
            {
                return ServiceUtils.ConvertChilds<List<UsuarioObservacaoModel>>(
                     unit.GetRepUsuarioObservacao().GetListObservacoes().ToList());
            });
        }

        /// <summary>
        /// Returns the notes attached to one user, converted to models.
        /// </summary>
        public List<UsuarioObservacaoModel> GetListObservacoesUser(int idUser)
        {
            return Execute("GetListObservacoesUser", null, unit =>
            {
                return ServiceUtils.ConvertChilds<List<UsuarioObservacaoModel>>(
                     unit.GetRepUsuarioObservacao().GetListObservacoesUser(idUser).ToList());
            });
        }

        /// <summary>
        /// Builds a probe ObservacaoLida for the repository query. The reader is the logged user,
        /// the read flag is true, and the note Id is taken from model.UsuarioId.
        /// </summary>
        public List<ObservacoesLidasModel> GetListObservacoesLidas(ObservacoesLidasModel model)
        {
            return Execute("GetListObservacoesLidas", null, unit =>
            {
                var repObservacoesLidas = unit.GetRepObservacoesLidas();

                var observacaoLida = new Data.Entities.ObservacaoLida();
                observacaoLida.Observacao = new Data.Entities.UsuarioObservacao();
                observacaoLida.UsuarioLeuId = model.UserLogadoId;
                observacaoLida.Observacao.Id = model.UsuarioId;
                observacaoLida.IsObservacaoLida = true;

                return ServiceUtils.ConvertChilds<List<ObservacoesLidasModel>>(repObservacoesLidas.GetObservacoesLidas(observacaoLida));
            });
        }

        /// <summary>
        /// Returns the notes on model.UsuarioId, as listed for the logged user, that have no read
        /// entry for that user. Each is returned as a model holding only ObsId.
        /// </summary>
        public List<ObservacoesLidasModel> GetListObservacoesNaoLidas(ObservacoesLidasModel model)
        {
            return Execute("GetListObservacoesNaoLidas", null, unit =>
            {
                var repObservacoesLidas = unit.GetRepObservacoesLidas();
                var repObservacoes = unit.GetRepUsuarioObservacao();

                List<ObservacoesLidasModel> listObservacoesNaoLidasModel = new List<ObservacoesLidasModel>();

                List<Data.Entities.UsuarioObservacao> usuarioObservacoes = repObservacoes.GetListObservacoesByUser(model.UserLogadoId, model.UsuarioId);

                // One probe object is reused for every note; its fields are overwritten before
                // each lookup.
                Data.Entities.ObservacaoLida observacaoLida = new Data.Entities.ObservacaoLida();
                observacaoLida.Observacao = new Data.Entities.UsuarioObservacao();

                foreach (var observacao in usuarioObservacoes)
                {
                    observacaoLida.Observacao.UsuarioId = observacao.UsuarioId;
                    observacaoLida.UsuarioLeuId = model.UserLogadoId;
                    observacaoLida.Observacao.Id = observacao.Id;

                    // A null result means there is no entry for this reader and note, so the note
                    // is reported as unread.
                    if (repObservacoesLidas.GetObservacoesNaoLidas(observacaoLida) == null)
                    {
                        listObservacoesNaoLidasModel.Add(new ObservacoesLidasModel()
                        {
                            ObsId = observacao.Id
                        });
                    }
                }

                return ServiceUtils.ConvertChilds<List<ObservacoesLidasModel>>(listObservacoesNaoLidasModel);
            });
        }

        /// <summary>
        /// Counts the notes attached to model.UsuarioId.
        /// </summary>
        public int GetTotalObservacoes(ObservacoesLidasModel model)
        {
            return Execute("GetTotalObservacoes", null, unit =>
            {
                return ServiceUtils.ConvertChilds<int>(unit.GetRepUsuarioObservacao().CountObservacoesByUser(model.UsuarioId));
            });
        }
       
        #region Acao Social

        /// <summary>
        /// Saves social-media links and their visibility flags. An unknown user gets a
        /// success-typed message carrying -1 in place of an id.
        /// </summary>
        public string UpdateSocial(UpdateSocialModel model)
        {
            return Execute("UpdateSocial", model, unit =>
            {
                var repUsuario = unit.GetRepUsuario();

                var user = repUsuario.GetUsuarioById(model.UsuarioId);

                if (user == null)
                {
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }

                user.Facebook = model.Facebook;
                user.Twitter = model.Twitter;
                user.Lattes = model.Lattes;
                user.Linkedin = model.Linkedin;
                user.IsPublicFacebook = model.IsPublicFacebook;
                user.IsPublicTwitter = model.IsPublicTwitter;
                user.IsPublicLattes = model.IsPublicLattes;
                user.IsPublicLinkedin = model.IsPublicLinkedin;
                user.DataAlteracao = DateTime.Now;
                // Records which logged-in user made the change, alongside the change time set
                // above.
                user.LastModifiedByUsuarioId = model.UsuarioLogadoId;

                repUsuario.Update(user);
                repUsuario.SaveChanges();

                return UMessage.SendSuccess(new List<string> { "Dados de midia social salvos com sucesso.", user.Id.ToString() });
            });
        }
        #endregion
    }
}
