/*
 * Handles web-service operations for the PEC sign-up and category change, badge and special-needs
 * choices on event registrations, certificate templates, roles, credits, and gift delivery at
 * events. Each public method passes an operation name, usually its model, and a lambda to Execute,
 * which hands the lambda a unit of work that supplies repositories and domain objects. Most
 * methods return a string built by UMessage. Several methods add text to UError and then check
 * HasErrors to choose between a success and an error response. The two gift methods follow the
 * same path: identify the person, load every requested gift, ask the gift domain for each gift's
 * status, then record and list only the gifts not yet delivered.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Business;
using Business.Domain;
using Business.Repositories;
using Business.Utils;
using UolPagSeguro = Uol.PagSeguro;
using Uol.PagSeguro.Constants;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Anuidade;
using SgunModels.Models;
using System.Xml.Serialization;
using Business.Interfaces;
using Data.Entities.Financeiro;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Allowed document extensions, including the leading dot. The incoming extension is
        /// lowercased before the check, so ".PDF" passes but "pdf" without a dot does not.
        /// </summary>
        private static readonly string[] ExtensoesDocumento = { ".pdf", ".jpg", ".jpeg", ".png", ".doc", ".docx" };

        /// <summary>
        /// Sets the user's association type from their registration category, optionally saves an
        /// uploaded document, and then requires an annuity for the latest current-year annuity. The
        /// association update runs before any document checks, and the annuity check runs last. An
        /// early return therefore comes after the earlier steps have already run.
        /// </summary>
        public string UploadCategoriaPEC(UploadCategoriaModel model, string path)
        {
            return Execute<string>("UploadCategoriaPEC", model, (unit) =>
            {
                string message = string.Empty;
                string messageArquivo = string.Empty;

                var usuarioDomain = unit.GetUsuarioDomain();
                var anuidadeRepository = unit.GetRepAnuidade();

                var usuario = unit.GetRepUsuario().GetUsuarioById(model.UsuarioId);

                int categoriaCadastro = GetStatusUsuario(model.UsuarioId).CategoriaCadastro;
                // A tipoId left at 0 means no association change is attempted.
                var tipoId = 0;

                // Maps the category from GetStatusUsuario to an association type. Categories 2 and
                // 13 use CategoriaResidente when it is positive and Academic otherwise. Category 3
                // takes CategoriaResidente as given, so 0 stays 0. Category 7 always becomes
                // Academic. Any other category keeps 0. For example, category 3 with
                // CategoriaResidente 0 gives tipoId 0, so the update below is skipped.
                switch (categoriaCadastro)
                {
                    case 2: /*(Acadêmico) PÓS*/
                        tipoId = model.CategoriaResidente > 0 ? model.CategoriaResidente : (int)Categoria.Academic;/* Como o cartão fidelidade tera acesso também na categoria do acadêmico, colocaremos o residente*/ ;
                        break;
                    case 3: /*(Residente) PÓS*/
                        tipoId = model.CategoriaResidente; /*(Residente(1) ou Residente(2))*/
                        break;
                    case 7: /*Graduandos*/
                        tipoId = (int)Categoria.Academic;
                        break;
                    case 13: /*Academico Camara*/
                        tipoId = model.CategoriaResidente > 0 ? model.CategoriaResidente : (int)Categoria.Academic;/* Como o cartão fidelidade tera acesso também na categoria do acadêmico, colocaremos o residente*/ ;
                        break;
                    default: break;
                }

                // KeepDocumentation is not set here, so UpdateUsuarioAssociacao receives that
                // property's default value.
                var associado = new AssociadoUpdateModel()
                {
                    IdTipo = tipoId,
                    IdUsuario = model.UsuarioId,
                    IsAssociado = true
                };

                if (tipoId > 0)
                {
                    message = usuarioDomain.UpdateUsuarioAssociacao(
                        unit, associado.IdUsuario, associado.IsAssociado, associado.IdTipo, model.Especialidade, associado.KeepDocumentation, null);

                    // The text returned by UpdateUsuarioAssociacao is replaced by a fixed success
                    // text only when UError holds no errors. Otherwise that returned text is kept
                    // as the message.
                    if (!UError.HasErrors())
                    {
                        message = "Dados do usuário salvos com sucesso.";
                    }
                }

                // The document steps run only when a file buffer was sent. Files go into a
                // per-year folder, "/Arquivos/DocumentosResidentes/<current year>", under the
                // physical root given in path.
                if (model.Buffer != null)
                {
                    var pathDownload = string.Format(@"/Arquivos/DocumentosResidentes/{0}", DateTime.Now.Year);

                    // The year folder is created before the user id and extension checks below.
                    // The folder can therefore exist even when the upload is then rejected.
                    if (!Directory.Exists(path + pathDownload))
                    {
                        Directory.CreateDirectory(path + pathDownload);
                    }

                    var repUsuario = unit.GetUsuarioDomain();

                    // An id of 0 is rejected here, but only on the upload branch. Without a buffer
                    // the id is not checked at this point.
                    if (model.UsuarioId == 0)
                        return UMessage.SendMessage(new
                        {
                            text = "É obrigatório informar o Id do usuário"
                        }, UMessageType.error);

                    var userOnDb = repUsuario.repUsuario.GetUsuarioById(model.UsuarioId);

                    // An unknown user is answered through SendSuccess with a two-item array of
                    // text and -1, not through an error message type.
                    if (userOnDb == null)
                        return UMessage.SendSuccess(new object[]
                        {
                            "Usuário inválido! Atualize a página e tente novamente.", -1
                        });

                    // A null extension is treated as an empty string, which fails the check
                    // instead of throwing.
                    if (!ExtensoesDocumento.Contains((model.Extension ?? string.Empty).ToLower()))
                        return UMessage.SendMessage(new
                        {
                            text = "Arquivo com formato inválido."
                        }, UMessageType.error);

                    // The name has the form "Login<login>-<ddMMyyyy>-<hhmmss>", and the extension
                    // is appended on the next line. The custom format "hh" is the 12-hour hour
                    // with no AM/PM marker.
                    var fileName = string.Format("Login{0}-{1}", userOnDb.Login, DateTime.Now.ToString("ddMMyyyy-hhmmss"));
                    var pathName = string.Format(@"{0}/{1}{2}", path + pathDownload, fileName, model.Extension);

                    // The buffer is copied to the file with MemoryStream.WriteTo. FileMode.Create
                    // replaces any existing file with the same name. Both streams are closed
                    // before the path is stored, so the file is complete when it is recorded.
                    var ms = new MemoryStream(model.Buffer);
                    var fs = new FileStream(pathName, FileMode.Create);
                    ms.WriteTo(fs);

                    ms.Close();
                    fs.Close(); fs.Dispose();
                    // Stores the web-relative path, meaning the same folder and name as on disk
                    // but without the physical root, so it can be served as a URL.
                    repUsuario.GravaPathDocumento(userOnDb,
                                           string.Format("{0}{1}{2}", "/Arquivos/DocumentosResidentes/" + DateTime.Now.Year + @"/", fileName,
                                                         model.Extension));

                    messageArquivo = "Documentação enviada com sucesso. Aguarde a aprovação.";
                }

                string urlBoleto = "";

                // The user must own an annuity whose AnoAnuidade equals that of the latest
                // current-year annuity. SingleOrDefault throws InvalidOperationException if the
                // user has two such records for that year.
                var lastAnnuity =     anuidadeRepository.GetLastAnuidadeByCurrentYear();
                
                
                if (usuario.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade))  
                {
                    var cobrancaId = usuario.Anuidades.SingleOrDefault(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade).CobrancaId;
                    // The boleto link is the UrlSGun app setting, followed by the handler path and
                    // the user's CobrancaId for that year.
                    urlBoleto = ConfigurationManager.AppSettings["UrlSGun"] + "/financeiro/shared/acaoGerarBoleto.ashx?cobrancaId=" + cobrancaId;
                }
                else
                {
                    // This error is returned even if the association and document steps above have
                    // already run.
                    return UMessage.SendMessage(new
                    {
                        text = "Usuario não possui anuidade Gerada"
                    }, UMessageType.error);
                }
                 
                 

                // When a document was stored, its message takes precedence over the association
                // message. The boleto URL is included either way.
                return UMessage.SendMessage(new { text = string.IsNullOrEmpty(messageArquivo) ? message : messageArquivo, url = urlBoleto, success = true }, UMessageType.success);



            });
        }

        /// <summary>
        /// Registers a new user from the public form as Academic, marks them as associated in the
        /// chosen category, and generates the latest annuity boleto for them. It returns the new
        /// id, Guid, password and whether the category requires documents. Any failure recorded in
        /// UError becomes a comma-joined error response.
        /// </summary>
        public string AddUserPEC(NovoUsuarioPECModel model)
        {
            return Execute<string>("AddUserPEC", model, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();
                var repUsuarioDomain = unit.GetUsuarioDomain();
                var anuidadeRepository = unit.GetRepAnuidade();
                var repInstituicao = unit.GetRepInstituicaoResidencia();
                var repEvento = unit.GetEventoDomain();
                var repCobranca = unit.GetCobrancaDomain();
                var anuidadeDomain = unit.GetAnuidadeDomain();
                var associados = unit.GetAssociados();
                var eventoPec = Convert.ToInt32(UAppSettings.GetSetting("EventoPEC"));

                Usuario usuario = null;

                var requerDocumento = false;
                AddUserPecModel retorno = null;

                // A null model only records an error here. The response is produced by the UError
                // check at the end.
                if (model == null)
                {
                    UError.AddMessage("UsuarioId ou NovoUsuario deve ser preenchido para a realização da inscrição.");
                }
                else
                {
                    // Overwrites any TipoId sent by the caller, so the category is always
                    // validated against Academic.
                    model.TipoId = (int)Categoria.Academic; //Todos que se cadastram no site são acadêmicos.

                    // The sign-up goes ahead only when the domain accepts the type and category
                    // pair. Otherwise an error is recorded.
                    if (repUsuarioDomain.IsValidAssociacao(model.TipoId, model.CategoriaUsuarioId))
                    {
                        // Builds the user with a single private email, a single private
                        // residential address marked as the billing address, and a single private
                        // phone of type NaoInformado. The residence institution is null when no
                        // name is given. Otherwise it is looked up by name and city, and a new one
                        // is built with name, city and state when that lookup returns null.
                        var usuarioCadastro = new Usuario
                        {
                            Nome = model.Nome,
                            Login = model.Login,
                            Senha = model.Senha,
                            Categoria = (int)Categoria.Default,
                            DataNascimento = model.DtNascimento,
                            Rg = model.Rg,
                            Crm = model.Crm,
                            CrmUf = model.CrmUf,
                            Sexo = model.Sexo.ToString(),
                            EstadoCivil = model.EstadoCivil,
                            RelUsuarioAssociado = new List<RelUsuarioAssociado>(),
                            RelUsuarioNaoAssociado = new List<RelUsuarioNaoAssociado>(),
                            DataInclusao = DateTime.Now,
                            DataAlteracao = DateTime.Now,
                            Emails = new List<Email> { new Email { Descricao = model.Email, IsPublic = false } },
                            Enderecos = new List<Endereco>
                            {
                                new Endereco
                                {
                                    Logradouro = model.Logradouro,
                                    Bairro = model.Bairro,
                                    Cep = model.Cep,
                                    Cidade = model.Cidade,
                                    Pais = model.Pais,
                                    Estado = model.Uf,
                                    Tipo = "Residencial",
                                    DeCobranca = true,
                                    IsPublic = false
                                }
                            },
                            Telefones = new List<Telefone>
                            {
                                new Telefone
                                {
                                    TelefoneDDI = model.Ddi,
                                    TelefoneDDD = model.Ddd,
                                    Numero = model.Telefone,
                                    Tipo = (Byte)TipoTelefone.NaoInformado,
                                    IsPublic = false
                                }
                            },
                            InstituicaoResidencia = !string.IsNullOrEmpty(model.InstituicaoResidencia) ? ((repInstituicao.First(x => x.Nome == model.InstituicaoResidencia && x.Cidade == model.InstituicaoCidade)) == null ? new InstituicaoResidencia { Nome = model.InstituicaoResidencia, Cidade = model.InstituicaoCidade, Estado = model.InstituicaoEstado } : repInstituicao.First(x => x.Nome == model.InstituicaoResidencia && x.Cidade == model.InstituicaoCidade)) : null
                        };

                        // A null result from AddUserPec is reported as an already registered user.
                        usuario = repUsuario.AddUserPec(usuarioCadastro, model.TipoId, model.CategoriaUsuarioId);

                        if (usuario == null)
                        {
                            UError.AddMessage("Usuario já cadastrado.");
                        }
                        else
                        {
                            // The association uses CategoriaUsuarioId as IdTipo, not the Academic
                            // TipoId that was used for validation. UpdateAssociado is another
                            // member of this class.
                            var associado = new AssociadoUpdateModel()
                            {
                                IdTipo = model.CategoriaUsuarioId,
                                IdUsuario = usuario.Id,
                                IsAssociado = true
                            };

                            UpdateAssociado(associado);

                            GeraAnuidadeModel geraAnuidade = new GeraAnuidadeModel() { };
                            // Unlike UploadCategoriaPEC, this uses GetLastAnuidade, not the
                            // current-year variant.
                            var lastAnnuity =   anuidadeRepository.GetLastAnuidade();

                            geraAnuidade.AnuidadeId = lastAnnuity.Id;

                            // The beneficiary passed to GeraAnuidadeUnicaNoBoleto comes from this
                            // lookup on the annuity's own list, matched by AnoAnuidade.
                            var boleto = lastAnnuity.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade);
                            // Generation runs only for a positive annuity id. The final false
                            // argument and AplicacaoEnum.MinhaArea go straight to the domain call.
                            if (geraAnuidade.AnuidadeId > 0)
                            {
                                var repBeneficiariosBoletoAnuidade = unit.GetRepBeneficiariosBoletoAnuidade();

                                geraAnuidade.AplicacaoId = (int)AplicacaoEnum.MinhaArea;
                                geraAnuidade.BeneficiarioBoletoId =
                                    repBeneficiariosBoletoAnuidade.GetListBeneficiariosBoletoByAnuidadeId(
                                        geraAnuidade.AnuidadeId)
                                                                .First()
                                                                .BeneficiarioBoletoId;
                                geraAnuidade.UsuarioId = usuario.Id;

                                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit,
                                                                         lastAnnuity,
                                                                         usuario, (int)AplicacaoEnum.MinhaArea, boleto.BeneficiarioBoletoId,
                                                                         false);

                                // Persists the generated annuity through the annuity repository.
                                anuidadeRepository.SaveChanges();
                            }

                            // Reads the RequerDocumento flag from the association category entry
                            // whose Id equals the chosen CategoriaUsuarioId.
                            requerDocumento = associados.Where(x => x.Id == model.CategoriaUsuarioId).FirstOrDefault().RequerDocumento;

                            // The password returned is whatever the saved user object holds after
                            // AddUserPec.
                            retorno = new AddUserPecModel { SgunId = usuario.Id, Guid = usuario.Guid, Senha = usuario.Senha, RequerDocumento = requerDocumento };
                        }
                    }
                    else
                    {
                        UError.AddMessage("Usuário não pode ser cadastrado pois o Tipo e/ou a Categoria são inválidos.");
                    }
                }
                // Joins all accumulated errors with "," using the "{0}" format per item. This
                // response replaces the result even if the user was created.
                if (UError.HasErrors()) return UMessage.SendMessage(UError.GetErrors(",", "{0}"), UMessageType.error);

                return UMessage.SendMessage(retorno, UMessageType.success);
            });
        }

        /// <summary>
        /// Metodo para salvar no banco de dados do SGUI se o usuario decidiu receber o cracha em casa
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ReceberCrachaEmCasa(ReceberCrachaEmCasaModel model)
        {
            // The change is allowed only when the event offers badge delivery at home and its
            // deadline is today or later. A null deadline becomes DateTime's default value (year
            // 1), which is always earlier than today, so the request is refused.
            return Execute<string>("ReceberCrachaEmCasa", model, (unit) =>
            {
                var repInscricao = unit.GetRepInscricao();
                var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);

                if (inscricao.Evento.EntregaCrachaEmCasa && (inscricao.Evento.DataLimiteEntregaCracha ?? new DateTime()) >= DateTime.Today)
                {
                    inscricao.ReceberCrachaEmCasa = model.ReceberCrachaEmCasa;
                    repInscricao.Update(inscricao);
                    repInscricao.SaveChanges();
                }
                else
                {
                    // The message is added to UError and later returned by SendErrors.
                    UError.AddMessage("Não é posssivel realizar esta operação.");
                }

                if (!UError.HasErrors())
                {
                    // Success carries an empty text. The caller only needs to know that the change
                    // was accepted.
                    return UMessage.SendSuccess("");
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Metodo para salvar no banco de dados do SGUI se o usuario tem necessidade especial para o chegar no evento
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ChangeInscNecessidadeEspecial(AlterarNecessidadeSpecialModel model)
        {
            return Execute<string>("ChangeInscNecessidadeEspecial", model, (unit) =>
            {
                var repInscricao = unit.GetRepInscricao();
                var inscricao = repInscricao.GetInscricaoById(model.InscricaoId);

                // The last day of internet registration still counts, because the comparison uses
                // >= against today's date.
                if (inscricao.Evento.DataFinalInscricoesInternet >= DateTime.Today)
                {
                    inscricao.NecessidadeEspecial = model.NecessidadeSpecial;
                    repInscricao.Update(inscricao);
                    repInscricao.SaveChanges();
                }
                else
                {
                    UError.AddMessage("Não é posssivel realizar esta operação.");
                }

                if (!UError.HasErrors())
                {
                    return UMessage.SendSuccess("");
                }

                return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Looks up a user by user name and password, with an empty string as the third argument.
        /// It converts the user and its children into a UsuarioModel. When no user matches, it
        /// returns an empty UsuarioModel, not null.
        /// </summary>
        public UsuarioModel LoginGarnezoSite(LoginModel model)
        {
            return Execute<UsuarioModel>("LoginGarnezoSite", model, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();

                var usuario = repUsuario.GetUsuario(model.UserName, model.Password, "");

                if (usuario != null)
                {
                    return ServiceUtils.ConvertChilds<UsuarioModel>(usuario, unit, true);
                }

                return new UsuarioModel();
            });
        }

        /// <summary>
        /// Returns the same fixed figures for every input. The model is only passed to Execute, and
        /// repEvento is not queried.
        /// </summary>
        public UsuarioEstatisticasModel GetEstatisticasByUser(string model)
        {
            return Execute<UsuarioEstatisticasModel>("GetEstatisticasByUser", model, (unit) =>
            {
                var repEvento = unit.GetRepEvento();

                return new UsuarioEstatisticasModel
                {

                    CreditosUtilizados = 0,

                    CreditosAdquiridos = 0,

                    Anuidades = 1,

                    InscricoesEventos = 2,

                    InscricoesParceiros = 0
                };
            });
        }

        /// <summary>
        /// Saves each uploaded image under "/Arquivos/certificado/modelos/" and points the
        /// template's normal or CNA image path at it. It then replaces every template of the event
        /// with the new one. Any exception yields a fatal_error message.
        /// </summary>
        public string UpdateModeloCertificado(UpdateModeloCertificadoModel model, string path)
        {
            return Execute<string>("UpdateModeloCertificado", model, (unit) =>
            {
                try
                {
                    var repModeloCertificado = unit.GetRepModeloCertificado();
                    var repEvento = unit.GetRepEvento();

                    foreach (var imagem in model.Imagens)
                    {
                        // Each image is checked as it is reached. A bad extension returns at once,
                        // and images written earlier in the loop stay on disk.
                        if (!new string[] { ".jpg", ".png", ".jpeg" }.Contains(imagem.Extension.ToLower()))
                            return UMessage.SendMessage("Arquivo com fomato invalido, envie um  arquivo .jpg ou .png", UMessageType.error);

                        var pathFiles = "/Arquivos/certificado/modelos/";
                        // GetFileName drops any directory part of NameFile, and the extension is
                        // appended separately. For example, "x/y/selo" with ".png" is written as
                        // "selo.png" in the models folder.
                        var nameFile = Path.GetFileName(imagem.NameFile);
                        var fullpath = string.Format(@"{0}/{1}{2}", path + pathFiles, nameFile, imagem.Extension);

                        using (var ms = new MemoryStream(imagem.Buffer))
                        {
                            // FileMode.Create overwrites a file of the same name. If the folder is
                            // missing, the exception is caught by the outer catch.
                            using (var fs = new FileStream(fullpath, FileMode.Create))
                            {
                                ms.WriteTo(fs);
                                ms.Close();
                                fs.Close();
                            }
                        }

                        // IsCna chooses which template path receives the image. A later image of
                        // the same kind overwrites an earlier path.
                        if (imagem.IsCna)
                        {
                            model.ModeloCertificado.PathImagemCertificadoCna = string.Format(@"{0}{1}{2}", pathFiles, nameFile, imagem.Extension);

                        }
                        else
                        {
                            model.ModeloCertificado.PathImagemCertificado = string.Format(@"{0}{1}{2}", pathFiles, nameFile, imagem.Extension);

                        }
                    }

                    var modeloCertificado = ServiceUtils.ConvertChilds<ModeloCertificado>(model.ModeloCertificado);

                    // Old templates are deleted and saved before the new one is added, so at most
                    // this new template remains for the event.
                    DeleteOldsCertificates(unit, modeloCertificado.EventoId);

                    repModeloCertificado.Add(modeloCertificado);
                    repModeloCertificado.SaveChanges();

                    return UMessage.SendSuccess("Certificado alterado com sucesso");
                }
                catch (Exception)
                {
                    return UMessage.SendMessage("Ocorreu um erro ao atualizar o certificado. Atualize a página e tente novamente.", UMessageType.fatal_error);
                }
            });
        }

        /// <summary>
        /// Removes all certificate templates of one event and saves at once. ToList materializes
        /// the query first, so the deletes do not run while that query is being enumerated.
        /// </summary>
        private void DeleteOldsCertificates(UnitOfWork unit, int eventoId)
        {
            var repModeloCertificado = unit.GetRepModeloCertificado();

            foreach (var modelo in repModeloCertificado.Where(x => x.EventoId == eventoId).ToList())
            {
                repModeloCertificado.Delete(modelo);
            }

            repModeloCertificado.SaveChanges();
        }

        /*
        public string UpdateCargoUsuario(CargoUsuarioModel model)
        {
            return Execute<string>("UpdateCargoUsuario", model, (unit) =>
            {
                try
                {
                    var repUsuario = unit.GetRepUsuario();

                    var usuario = repUsuario.GetUsuarioById(model.UsuarioId);

                    usuario.Cargo = new UsuarioCargo
                    {
                        CargoId = model.CargoId,
                        UsuarioId = model.UsuarioId
                    };

                    repUsuario.SaveChanges();

                    return UMessage.SendSuccess("Cargo alterado.");
                }
                catch (Exception)
                {
                    return UMessage.SendMessage("Ocorreu um erro ao atualizar. Atualize a página e tente novamente.", UMessageType.fatal_error);
                }
            });
        }
        */

        public List<CargoModel> GetCargos()
        {
            // Returns all roles converted to CargoModel, with no filter.
            return Execute<List<CargoModel>>("GetCargos", null, (unit) =>
            {
                return ServiceUtils.ConvertChilds<List<CargoModel>>(unit.GetRepCargo().GetAll().ToList());
            });
        }

        public List<UsuarioCargoModel> GetUsuariosCargo()
        {
            return Execute<List<UsuarioCargoModel>>("GetUsuariosCargo", null, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();

                // Only users with a role whose CargoId is positive are loaded. The projection then
                // runs in memory on the loaded list.
                var usuarios = repUsuario.Where(x => x.Cargo != null && x.Cargo.CargoId > 0).ToList();

                var result = (from u in usuarios
                              select new UsuarioCargoModel
                              {
                                  Id = u.Id,
                                  Nome = u.Nome,
                                  CargoId = u.Cargo.CargoId,
                                  CargoNome = u.Cargo.Cargo.Nome
                              }).ToList();

                return result;

            });
        }

        public ListModel<UsuarioCreditoUtilizadoModel> GetCreditosUtilizadosByUser(ListModelWithFilter<int> model)
        {
            return Execute<ListModel<UsuarioCreditoUtilizadoModel>>("GetCreditosUtilizadosByUser", model, (unit) =>
            {
                var repCreditos = unit.GetRepUsuarioCreditoUtilizado();

                // Lists the credits used by the user whose id is in model.Filtro. UDataTable is
                // built with the second argument 25, then GetResultModel applies the request's
                // list settings.
                return new UDataTable<UsuarioCreditoUtilizadoModel, UsuarioCreditoUtilizadoModel>(
                    repCreditos.GetCreditosUtilizadosByUserId(model.Filtro),
                    25).GetResultModel(model, unit, false);
            });
        }

        public UsuarioCreditoDisponivelModel GetCreditoDisponivelByUser(int model)
        {
            return Execute<UsuarioCreditoDisponivelModel>("GetCreditoDisponivelByUser", model, (unit) =>
            {
                var repUsuarioCredito = unit.GetRepUsuarioCredito();

                // Queries the available credit separately for annuity credit and registration
                // credit of the given user id.
                var result = new UsuarioCreditoDisponivelModel
                {
                    Anuidade = repUsuarioCredito.GetValorCreditoByUserIdAndTipoCredito(model, TipoCredito.Anuidade),
                    Inscricao = repUsuarioCredito.GetValorCreditoByUserIdAndTipoCredito(model, TipoCredito.Inscricao)
                };

                return result;

            });
        }

        public List<ProdutoBrindeModel> GetListProdutoEvento()
        {
            return Execute<List<ProdutoBrindeModel>>("GetListProdutoEvento", null, (unit) =>
            {
                // Returns every gift product, ordered by Descricao.
                return
                        ServiceUtils.ConvertChilds<List<ProdutoBrindeModel>>(
                            unit.GetRepProdutoBrinde().GetAll().OrderBy(x => x.Descricao), unit, false);
            });
        }

        /// <summary>
        /// Delivers gifts to a user identified by login. Every requested gift id must exist before
        /// any status is checked. Each gift status is then "liberado" (free to deliver) or
        /// "entregue" (already delivered), and any other value stops the request with a
        /// pending-issue message. Only free gifts are recorded. For example, if gifts 3 and 5 are
        /// requested and 3 was already delivered, only 5 is recorded and listed.
        /// </summary>
        public string CpfBrinde(VerificaBrindeModel model)
        {
            // Null is passed to Execute in place of the model.
            return Execute<string>("CpfBrinde", null, (unit) =>
            {
                try
                {
                    var repProdutoBrinde = unit.GetRepProdutoBrinde();
                    var brindeDomain = unit.GetBrindeDomain();
                    var usuario = unit.GetUsuarioDomain().repUsuario.GetUsuarioByLogin(model.Usuario);

                    if (usuario != null)
                    {
                        var listBrindes = new List<ProdutoBrinde>();

                        foreach (var produtoBrindeId in model.ProdutoBrindeId)
                        {
                            var brinde = repProdutoBrinde.Where(x => x.Id == produtoBrindeId).FirstOrDefault();

                            if (brinde == null)
                            {
                                // An unknown gift id stops the request before any gift is
                                // recorded.
                                return UMessage.SendMessage("Há Brinde inválido.", UMessageType.error);
                            }

                            listBrindes.Add(brinde);
                        }

                        var jaEntregue = new List<int>();

                        foreach (var brinde in listBrindes)
                        {
                            var verificaBrinde = brindeDomain.VerificaBrindeCpf(usuario.Id, model.AnoAnuidade, brinde.Id);

                            if (verificaBrinde != "liberado")
                            {
                                if (verificaBrinde == "entregue")
                                {
                                    jaEntregue.Add(brinde.Id);
                                }
                                else
                                {
                                    return UMessage.SendMessage("Existe alguma pendência com a GARNEZO, se digija a secretária!", UMessageType.fatal_error);
                                }
                            }
                        }

                        // When every requested gift is already delivered, an error is returned. An
                        // empty id list also gives 0 == 0 and takes this path. A repeated id is
                        // counted twice on both sides.
                        if (jaEntregue.Count == listBrindes.Count)
                        {
                            return UMessage.SendMessage(usuario.Nome + ", já recebeu os brindes selecionados para entrega", UMessageType.error);
                        }

                        // The success text is HTML: the user's name, then one "<br>"-separated
                        // line per gift to hand over.
                        var message = usuario.Nome + "<br>";

                        foreach (var brinde in listBrindes)
                        {
                            if (!jaEntregue.Contains(brinde.Id))
                            {
                                brindeDomain.AddBrinde(usuario.Id, brinde.Id);
                                message += "* Entregar o brinde " + brinde.Descricao + "<br>";
                            }
                        }

                        return UMessage.SendSuccess(message);

                    }
                    // A login that matches no user ends here.
                    return UMessage.SendMessage("Seu código não é válido.", UMessageType.fatal_error);
                }
                catch (Exception)
                {
                    // Any exception returns this fixed text, which speaks of updating a
                    // certificate.
                    return UMessage.SendMessage("Ocorreu um erro ao atualizar o certificado. Atualize a página e tente novamente.", UMessageType.fatal_error);
                }

            });
        }

        /// <summary>
        /// Delivers gifts based on a registration code: one prefix character followed by a
        /// registration id. The registration's login leads to the user whose id is passed to the
        /// status check and used for recording. The flow after loading the gifts matches CpfBrinde.
        /// </summary>
        public string Brinde(VerificaBrindeModel model)
        {
            return Execute<string>("Brinde", null, (unit) =>
            {
                try
                {
                    var repProdutoBrinde = unit.GetRepProdutoBrinde();
                    var repInscricao = unit.GetRepInscricao();
                    var repUsuario = unit.GetRepUsuario();
                    var brindeDomain = unit.GetBrindeDomain();
                    var Cpf = 0;
                    var usuarioId = 0;

                    // Parses everything after the first character. For example, "512345" gives
                    // 12345. If parsing fails, the value stays 0. An empty code makes Substring
                    // throw, which the catch turns into the generic error. Despite its name,
                    // usuarioId holds a registration id.
                    int.TryParse(model.Usuario.Substring(1, model.Usuario.Length - 1), out usuarioId);

                    var letraInscricao = model.Usuario.Substring(0, 1);

                    var inscricao = repInscricao.Where(x => x.Id == usuarioId).FirstOrDefault();

                    // A code with prefix "8" is refused, and so is a code whose registration id
                    // matches nothing.
                    if (letraInscricao != "8" && (inscricao != null))
                    {
                        var listBrindes = new List<ProdutoBrinde>();

                        foreach (var produtoBrindeId in model.ProdutoBrindeId)
                        {
                            var brinde = repProdutoBrinde.Where(x => x.Id == produtoBrindeId).FirstOrDefault();

                            if (brinde == null)
                            {
                                return UMessage.SendMessage("Há Brinde inválido.", UMessageType.error);
                            }

                            listBrindes.Add(brinde);
                        }

                        // The user is found through the login stored on the registration. Cpf
                        // receives that user's Id, and it stays 0 when no user matches.
                        var usuario = repUsuario.Where(x => x.Login == inscricao.UsuarioEvento.LoginUsuario).FirstOrDefault();

                        if (usuario != null)
                        {
                            Cpf = usuario.Id;
                        }

                        var jaEntregue = new List<int>();

                        foreach (var brinde in listBrindes)
                        {
                            // The status check receives the registration id, the annuity year, the
                            // gift and the user id found above.
                            var verificaBrinde = brindeDomain.VerificaBrinde(usuarioId, model.AnoAnuidade, brinde.Id, Cpf);

                            if (verificaBrinde != "liberado")
                            {
                                if (verificaBrinde == "entregue")
                                {
                                    jaEntregue.Add(brinde.Id);
                                }
                                else
                                {
                                    return UMessage.SendMessage("Existe alguma pendência com a GARNEZO, se digija a secretária!", UMessageType.fatal_error);
                                }
                            }
                        }

                        if (jaEntregue.Count == listBrindes.Count)
                        {
                            return UMessage.SendMessage(usuario.Nome + ", já recebeu os brindes selecionados para entrega", UMessageType.error);
                        }

                        var message = usuario.Nome + "<br>";

                        foreach (var brinde in listBrindes)
                        {
                            if (!jaEntregue.Contains(brinde.Id))
                            {
                                // The delivery is recorded against the user found through the
                                // registration's login, not against the registration id.
                                brindeDomain.AddBrinde(usuario.Id, brinde.Id);
                                message += "* Entregar o brinde " + brinde.Descricao + "<br>";
                            }
                        }

                        return UMessage.SendSuccess(message);
                    }
                    return UMessage.SendMessage("Seu código não é válido.", UMessageType.fatal_error);
                }
                catch (Exception)
                {
                    // Any exception, including a malformed code, returns this fixed error text.
                    return UMessage.SendMessage("Ocorreu um erro ao confirmar o brinde! Atualize a página e tente novamente.", UMessageType.fatal_error);
                }

            });
        }
    }
}
