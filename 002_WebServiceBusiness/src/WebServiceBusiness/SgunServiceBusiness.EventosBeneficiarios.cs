/*
 * Implements part of a service class whose public methods each call Execute with an operation
 * name, a parameter object and a lambda that receives a UnitOfWork and does the work through its
 * repositories and domain objects. The work covers billing a member's annual fee (anuidade),
 * listing events and certificates, saving and reading profile images, and linking boleto and card
 * beneficiaries to annual fees, events, generated fees and registrations. It also covers reading
 * billing addresses and faculties. The internal GeraCobrancaAgregadoOrResidenteOrCorrespondente
 * method has no Execute wrapper: it works on a UnitOfWork the caller already holds, so its changes
 * belong to that caller's unit. No state is kept between calls; every method gets what it needs
 * from the unit it is given.
 */
namespace WebServiceBusiness
{
    using Business;
    using Business.Domain;
    using Business.Financeiro;
    using Business.Repositories;
    using Business.Utils;
    using Data.Entities;
    using Data.Entities.Anuidade;
    using Data.Entities.Evento;
    using Data.Entities.Financeiro;
    using Newtonsoft.Json;
    using SgunModels;
    using SgunModels.Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Web;

    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Makes sure the user has a billable annual fee for the chosen year. If no AnuidadeGerada
        /// exists for that year, it generates one with a single boleto. If one exists but has no
        /// Cobranca, or its Cobranca is cancelled, it builds a new Cobranca for non-Atleta
        /// associates and attaches a boleto payment. It does nothing when a live Cobranca already
        /// exists. A null atendente is passed through to the generation and settlement calls.
        /// </summary>
        internal void GeraCobrancaAgregadoOrResidenteOrCorrespondente(UnitOfWork unit, Usuario user, string atendente = null)
        {
            // The active association is the one with no DataFim. FirstOrDefault may yield null,
            // and the value is only dereferenced in the second branch below.
            var usrAssociado = user.RelUsuarioAssociado.Where(x => x.DataFim == null).FirstOrDefault();
            var anuidadeDomain = unit.GetAnuidadeDomain();
            var cobrancaDomain = unit.GetCobrancaDomain();
            var repAnuidade = unit.GetRepAnuidade();
            GeraAnuidadeModel gAModel = new GeraAnuidadeModel();
            // Uses the fee row for the current year when one exists. Otherwise it falls back to
            // the row with the highest AnoAnuidade, so a missing current year reuses the latest
            // configured year. First throws if the table has no rows at all.
            var anuidade = repAnuidade.Where(x => x.AnoAnuidade == DateTime.Today.Year).Any() ? repAnuidade.First(x => x.AnoAnuidade == DateTime.Today.Year) : repAnuidade.GetAll().OrderByDescending(x => x.AnoAnuidade).First();
            gAModel.AnuidadeId = anuidade.Id;
            var repBenefBoletoAnui = unit.GetRepBeneficiariosBoletoAnuidade();
            gAModel.AplicacaoId = 1;
            // First throws unless the chosen fee has at least one active boleto beneficiary link.
            gAModel.BeneficiarioBoletoId = repBenefBoletoAnui.GetListBeneficiariosBoletoByAnuidadeId(gAModel.AnuidadeId).Where(x => x.StatusAtivo).First().BeneficiarioBoletoId;
            gAModel.UsuarioId = user.Id;
            // This active link, read from the fee's own collection, supplies the Id passed to
            // GeraAnuidadeUnicaNoBoleto and the BeneficiarioBoleto used for the boleto payment
            // below.
            var benefBoleto = anuidade.BeneficiariosBoletoAnuidade.FirstOrDefault(x => x.StatusAtivo);

            //anuidade gerada que eu to calculando para saber se já foi gerado
            var anuidadeGerada = user.Anuidades.Where(x => x.Anuidade.AnoAnuidade == anuidade.AnoAnuidade).FirstOrDefault();

            // anuidadeGerada was selected by matching year, so in practice a non-null value falls
            // through to the else-if. Only a user with no fee for this year gets a freshly
            // generated one.
            if (anuidadeGerada == null || anuidade.AnoAnuidade != anuidadeGerada.Anuidade.AnoAnuidade)
            {
                anuidadeDomain.GeraAnuidadeUnicaNoBoleto(unit, anuidade, user, 1, benefBoleto.Id, true, atendente);
            }
            else if (anuidadeGerada.Cobranca == null || anuidadeGerada.Cobranca.StatusCobranca == StatusCobranca.Cancelado)
            {
                // Associates of type Atleta are never re-billed here; the existing fee stays
                // without a valid Cobranca.
                if (usrAssociado.AssociadoId != (int)TipoAssociacao.Atleta)
                {
                    // The new Cobranca is linked back to the generated fee through three fields
                    // (entity, Id and token), so later lookups by any of them find it.
                    var reciboCobranca = anuidadeDomain.PopulaCobranca(1, anuidadeGerada, usrAssociado.AssociadoId, TipoAssociacao.Anuidade, true, unit);
                    anuidadeGerada.Cobranca = reciboCobranca;
                    anuidadeGerada.CobrancaId = reciboCobranca.Id;
                    anuidadeGerada.TokenCobranca = reciboCobranca.TokenCobranca;
                    // The boleto is issued for the Cobranca's net value (ValorLiquido), after
                    // discounts, not its gross value.
                    var pgboleto = cobrancaDomain.CreateCedenteBoleto(anuidade, usrAssociado.AssociadoId, reciboCobranca.ValorLiquido);
                    cobrancaDomain.AddPagamentoBoleto(reciboCobranca.Id, benefBoleto.BeneficiarioBoleto, pgboleto, true);
                    // A fully discounted fee has zero net value and would leave a boleto that is
                    // never paid. Here it is settled at once as an exemption (Isencao), recording
                    // ValorDesconto as the discount and the current time as the settlement moment.
                    if (reciboCobranca.ValorLiquido == decimal.Zero)
                    {
                        GerenciadorFinanceiro.FinalizarCobranca(unit, reciboCobranca, TipoBaixa.Isencao, reciboCobranca.ValorDesconto, reciboCobranca.ValorLiquido, DateTime.Now, "", null, atendente);
                    }
                }
            }
        }

        public string RemoveArquivo(int residentId, int docNumber)
        {
            // The resident is loaded by id and handed to the domain together with that same id and
            // the document number; the domain's return string is passed back unchanged.
            return Execute<string>("RemoveArquivo", new { residentId, docNumber }, (unit) =>
            {
                var userDomain = unit.GetUsuarioDomain();
                var userResidente = userDomain.repUsuario.GetUsuarioById(residentId);
                return userDomain.RemoveArquivo(userResidente, residentId, docNumber);
            });
        }

        /*
        public EstatisticasModel GetEstatisticas()
        {
            return Execute("GetEstatisticas", null, e => e.GetEstatisticas());
        }
        */

        public ListModel<EventoModel> GetAllEvento(ListModel model)
        {
            return Execute<ListModel<EventoModel>>("GetAllEvento", model, (unit) =>
            {
                // Only events that are neither deleted nor hidden are offered. The request model
                // goes to GetResultModel, which builds the returned page.
                return new UDataTable<Data.Entities.Evento.Evento, EventoModel>(unit.GetRepEvento().Where(x => x.IsDeleted == false && x.IsHidden == false), 25).GetResultModel(model, unit, true);
            });
        }

        public List<EventoModel> GetListAllEventos()
        {
            // Unlike GetAllEvento and GetListEventos, this applies no IsDeleted or IsHidden
            // filter. It loads every event into memory before converting.
            return Execute("GetListAllEventos", null, e => e.GetRepEvento().GetAll().ToList().ConvertChilds<List<EventoModel>>());
        }
        public string ConvertXmlToHtmlTableByPath(string path)
        {
            return Execute<string>("ConvertXmlToHtmlTableByPath", path, (unit) =>
           {
               var repasseFebrasgoXmlRep = unit.GetRepRepasseFebrasgoXml();
               // Only an exactly empty path is caught here, and it is reported through SendSuccess
               // rather than as an error. A null path is not equal to string.Empty and goes on to
               // the repository.
               if (path == string.Empty)
               {
                   return UMessage.SendSuccess("É necessário informar o path do arquivo de repasse.");
               }
               return repasseFebrasgoXmlRep.ConvertXmlToHtmlTableByPath(path);
           });
        }

        public RepasseFebrasgoHtmlModel ConvertXmlToHtmlTableByAnuidadeGeradaId(string localParth, int anuidadeGeradaId)
        {
            return Execute<RepasseFebrasgoHtmlModel>("ConvertXmlToHtmlTableByAnuidadeGeradaId", anuidadeGeradaId, (unit) =>
            {
                var anuidadesDomain = unit.GetAnuidadeDomain();
                var anuidadeGeradarep = unit.GetRepAnuidadeGerada();
                // An id of 0 records an error through UError and returns null instead of a model.
                // Negative ids are not caught here.
                if (anuidadeGeradaId == 0)
                {
                    UError.AddMessage("É necessário informar o Id de Anuidade Gerada.");
                    return null;
                }

                // The generated fee is loaded to fill the model's Id and date. It must have a
                // RepasseFebrasgoXml, because both are read from it without a null check.
                var anuidadeGerada = anuidadeGeradarep.GetAnuidadeGeradaById(anuidadeGeradaId);

                var str = anuidadesDomain.ConvertXmlToHtmlTableByAnuidadeGeradaId(localParth, anuidadeGeradaId);
                var model = new RepasseFebrasgoHtmlModel()
                {
                    RepasseFebrasgoXmlId = anuidadeGerada.RepasseFebrasgoXml.Id,
                    RepasseFebrasgoXmlData = anuidadeGerada.RepasseFebrasgoXml.DataCadastro.ToShortDateString(),
                    HTML = str
                };
                return model;
            });

        }

        public List<AnuidadeModel> GetListAnuidade()
        {
            return Execute<List<AnuidadeModel>>("GetListAnuidade", null, (unit) =>
            {
                // Returns every configured annual fee, unfiltered and in repository order.
                return ServiceUtils.ConvertChilds<List<AnuidadeModel>>(unit.GetRepAnuidade().GetAll().ToList());
            });
        }

        public string SaveImagemPerfil(ImagemPerfilModel model, string path)
        {
            // Only Extension, UsuarioId and UsuarioLogin are copied into the object handed to
            // Execute, so the image bytes (Buffer and Base64) are left out of it. The lambda still
            // reads the full incoming model.
            var modelOperation = new ImagemPerfilModel()
            {
                Extension = model.Extension,
                UsuarioId = model.UsuarioId,
                UsuarioLogin = model.UsuarioLogin
            };

            return Execute("SaveImagemPerfil", modelOperation, (unit) =>
              {
                  // The check lowercases the extension, so ".JPG" or ".PNG" are accepted. The
                  // leading dot is required, and a null Extension throws.
                  if (!new string[] { ".jpg", ".png", ".jpeg" }.Contains(model.Extension.ToLower()))
                  {
                      return UMessage.SendMessage("Arquivo com fomato invalido, envie um  arquivo .jpg ou .png");
                  }

                  var linkFile = @"/Arquivos/ImagesPerfil/";
                  if (model.UsuarioId == 0)
                  {
                      return UMessage.SendMessage("É obrigatório informar o Id do usuário");
                  }

                  var user = unit.GetRepUsuario().GetUsuarioById(model.UsuarioId);
                  // When UsuarioLogin is null, the id alone identifies the user. When it is given,
                  // it must equal the stored login. A failure is returned through SendSuccess with
                  // the message and -1 as its payload.
                  if (user == null || (user.Login != model.UsuarioLogin && model.UsuarioLogin != null))
                  {
                      return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                  }

                  // The file name depends only on the login. Every upload for a user overwrites
                  // the same file, and a PNG is saved under a .jpg name. Example: login "abc"
                  // gives "User-abc.jpg" and "User-abc-200x300.jpg".
                  var fileName = string.Format("User-{0}", user.Login);
                  var imagePathLarge = string.Format(@"{0}/{1}{2}", path + linkFile, fileName, ".jpg");
                  // A non-empty Base64 string takes precedence and replaces whatever Buffer
                  // already held. Without it, Buffer must already contain the image bytes.
                  if (!string.IsNullOrEmpty(model.Base64))
                  {
                      model.Buffer = Convert.FromBase64String(model.Base64);
                  }

                  using (var ms = new MemoryStream(model.Buffer))
                  {
                      // FileMode.Create truncates any existing file, so the previous full-size
                      // image is replaced.
                      using (var sw = new FileStream(imagePathLarge, FileMode.Create))
                      {
                          ms.WriteTo(sw);
                          ms.Close();
                          sw.Close();
                      }
                  }

                  var imagePathSmall = string.Format(@"{0}/{1}-200x300{2}", path + linkFile, fileName, ".jpg");
                  // The smaller copy is produced by UImage.ResizeImage from the same bytes with
                  // 200 and 300 as its size arguments. It is written after the full-size file, so
                  // a failure here leaves the new large image on disk.
                  using (var ms = new MemoryStream(new UImage().ResizeImage(model.Buffer, 200, 300)))
                  {
                      using (var sw = new FileStream(imagePathSmall, FileMode.Create))
                      {
                          ms.WriteTo(sw);
                          ms.Close();
                          sw.Close();
                      }
                  }

                  // The database stores the web-relative path, not the disk path built from the
                  // path argument. The smaller copy's name is not stored; it is derived by the
                  // same naming rule.
                  return unit.GetRepUsuario().SaveImagePerfil(user.Id, string.Format("{0}{1}{2}", "/Arquivos/ImagesPerfil/", fileName, ".jpg"));
              });
        }

        public string GetImagemPerfil(int usuarioId, string path)
        {
            return Execute("GetImagemPerfil", usuarioId, (unit) =>
            {
                // The caller's path is passed straight to the repository, which builds the result.
                return unit.GetRepUsuario().GetImagemPerfil(usuarioId, path);
            });
        }

        public string UpdateStatusImpressaoCertificado(int inscricaoId)
        {
            return Execute("UpdateStatusImpressaoCertificado", inscricaoId, (unit) =>
            {
                var repInscricao = unit.GetRepInscricao();

                // Non-positive ids are rejected before the repository is touched.
                if (inscricaoId <= 0)
                {
                    return UMessage.SendMessage("InscriçãoId inválido");
                }

                return repInscricao.AtualizaStatusImpressaoCertificado(inscricaoId);
            }
            );
        }

        public List<EventoModel> GetListEventosParaEmissaoCertificado(string loginUsuario, bool statusImpressaoCertificado)
        {
            return Execute("GetListEventosParaEmissaoCertificado", new { loginUsuario, statusImpressaoCertificado }, (unit) =>
                {
                    // The user id is resolved from the login. If no user matches, FirstOrDefault
                    // yields 0, and both that id and the raw login are passed to the repository.
                    return unit.GetRepEvento().GetListEventosParaEmissaoCertificado(unit.GetRepUsuario().Where(x => x.Login == loginUsuario).Select(x => x.Id).FirstOrDefault(), loginUsuario, statusImpressaoCertificado).ConvertChilds<List<EventoModel>>();
                });
        }

        public List<EventoModel> GetListEventosParaInscricao()
        {
            return Execute("GetListEventosParaInscricao", null, (unit) =>
                            {
                                // The selection of events open for registration is made entirely
                                // by the repository.
                                return unit.GetRepEvento().GetListEventosParaInscricao().ConvertChilds<List<EventoModel>>();
                            }
            );
        }

        public ListArquivosEventoModel GetArquivosByEventoId(int eventoId)
        {
            return Execute<ListArquivosEventoModel>("GetArquivosByEventoId", eventoId, (unit) =>
            {
                var model = new ListArquivosEventoModel();
                var evento = unit.GetRepEvento().GetEventoByIdWithIncludeMateriais(eventoId);
                // An event with no materials returns the model as constructed, leaving Groups and
                // Files untouched. Otherwise Groups holds each distinct group once and Files holds
                // one entry per material.
                if (evento.Materiais != null && evento.Materiais.Count() > 0)
                {
                    model.Groups = evento.Materiais.Select(x => x.Group).Distinct().ToList();
                    model.Files = evento.Materiais.Select(x => new ArquivoEventoModel() { Group = x.Group, Name = x.Name, UrlFile = x.UrlFile }).ToList();
                }
                return model;
            });
        }

        public List<EventoModel> GetListEventos()
        {
            // Applies the same filter as GetAllEvento (not deleted, not hidden) but returns the
            // full list without paging.
            return Execute(
                "GetListEventos",
                null,
                e => e.GetRepEvento().Where(x => !x.IsDeleted && !x.IsHidden).ToList().ConvertChilds<List<EventoModel>>()
                );
        }

        public List<CertificadoModel> GetListCertificadosByListEvento(List<int> listaEventoId, string loginUsuario, bool statusImpressaoCertificado)
        {

            // The anonymous object serves as Execute's parameter and as the source of the
            // repository arguments, so the two always carry the same values.
            var modelFake = new { listaEventoId, loginUsuario, statusImpressaoCertificado };

            return Execute("GetListCertificadosByListEvento",
                modelFake,
            (unit) =>
            {
                return unit.GetRepInscricao().GetListCertificadosByListEvento(modelFake.listaEventoId, modelFake.loginUsuario, modelFake.statusImpressaoCertificado).ConvertChilds<List<CertificadoModel>>();
            }
                );
        }

        public string GenerateListInscritosEmEventoComPontuacaoCna(string path, int eventoId)
        {
            return Execute("GenerateListInscritosEmEventoComPontuacaoCna", eventoId, (unit) =>
            {
                var repInscricao = unit.GetRepInscricao();
                // Both a non-empty path and a positive event id are required. Otherwise the
                // request is answered through SendSuccess with a message, and no file is
                // generated.
                if (!string.IsNullOrEmpty(path) && eventoId > 0)
                {
                    return repInscricao.GerarListaInscritosEmEventoComPontuacaoCna(path, eventoId);
                }

                return UMessage.SendSuccess("é obrigatório informar o caminho do arquivo e o id do evento");
            });
        }

        public List<CertificadoModel> GetListCertificadosByEventoId(int eventoId, string loginUsuario, bool statusImpressaoCertificado)
        {
            // The same anonymous object is passed to Execute and used for the repository call.
            var modelFake = new { eventoId, loginUsuario, statusImpressaoCertificado };

            return Execute("GetListCertificadosByEventoId",
                modelFake,
                (unit) =>
                {
                    return unit.GetRepInscricao().GetListCertificadosByEventoId(modelFake.eventoId, modelFake.loginUsuario, modelFake.statusImpressaoCertificado).ConvertChilds<List<CertificadoModel>>();
                });
        }

        public List<EventoPontuacaoCnaModel> GetInscritosEmEventoComPontuacaoCna(int eventoId)
        {
            return Execute<List<EventoPontuacaoCnaModel>>("GetInscritosEmEventoComPontuacaoCna", eventoId, (unit) =>
            {
                var repInscricao = unit.GetRepInscricao();

                // The repository result is converted to the service model list as returned, with
                // no further filtering.
                return ServiceUtils.ConvertChilds<List<EventoPontuacaoCnaModel>>(repInscricao.GetInscritosEmEventoComPontuacaoCna(eventoId));
            });
        }

        public List<EventoModel> GetEventosComPontuacaoCna()
        {
            return Execute("GetEventosComPontuacaoCna", null, (unit) =>
            {
                var repEventoRep = unit.GetRepEvento();

                return ServiceUtils.ConvertChilds<List<EventoModel>>(repEventoRep.GetEventosComPontuacaoCna());
            });
        }

        public string UpdateBeneficiariosEvento(int eventoId, int beneficiarioBoletoId, int beneficiarioCartaoId, int parcelas, int desconto)
        {
            // Bundles the arguments so Execute receives them as one object; the domain's return
            // string is passed back as is.
            var model = new { eventoId, beneficiarioBoletoId, beneficiarioCartaoId, parcelas, desconto };

            return Execute<string>("UpdateBeneficiariosEvento", model, (unit) =>
           {
               var eventoDomain = unit.GetEventoDomain();

               return eventoDomain.UpdateBeneficiariosEvento(model.eventoId, model.beneficiarioBoletoId, model.beneficiarioCartaoId, model.parcelas, model.desconto);
           });
        }

        public ListModel<EventoCategoriaPrazoModel> GetAllEventoCategoriaPrazoByFilter(ListModelWithFilter<int> model)
        {
            return Execute<ListModel<EventoCategoriaPrazoModel>>("GetAllEventoCategoriaPrazoByFilter", model, (unit) =>
            {
                // Rows are ordered by TipoAssociacao descending, then CategoriaNome ascending,
                // then Prazo descending. The event id comes from the request's Filtro.
                IOrderedQueryable<EventoCategoriaPrazo> dataList = unit.GetRepEventoCategoriaPrazo().GetListEventoCategoriaPrazoByEventoId(model.Filtro).OrderByDescending(x => x.TipoAssociacao).ThenBy(x => x.CategoriaNome).ThenByDescending(x => x.Prazo);
                // SortCol is cleared, so the request carries no sort column into GetResultModel.
                model.SortCol = "";
                return new UDataTable<EventoCategoriaPrazo, EventoCategoriaPrazoModel>(dataList, 100).GetResultModel(model, unit, false);
            });
        }

        public string UpdateEventoCategoriaPrazo(EventoCategoriaPrazoModel model)
        {
            return Execute<string>("UpdateEventoCategoriaPrazo", model, (unit) =>
           {
               var repEventoCategoriaPrazo = unit.GetRepEventoCategoriaPrazo();

               // CategoriaNome is overwritten from the repository before saving. Only
               // TipoAssociacao equal to Associados reads the associates table. Every other value,
               // including unexpected ones, reads the non-associates table.
               if (model.TipoAssociacao == (int)EnumGlobalModel.TipoAssociacao.Associados)
               {
                   var repAssociados = unit.GetAssociados();
                   model.CategoriaNome = repAssociados.GetAssociadoNameById(model.Categoria);
               }
               else
               {
                   var repNaoAssociados = unit.GetNaoAssociados();
                   model.CategoriaNome = repNaoAssociados.GetAssociadoNameById(model.Categoria);
               }

               return repEventoCategoriaPrazo.UpdateEventoCategoriaPrazo(ServiceUtils.ConvertChilds<EventoCategoriaPrazo>(model));
           });
        }

        public string SaveBeneficiariosBoletoAnuidade(int anuidadeId, int beneficiarioBoletoId)
        {
            var model = new { anuidadeId, beneficiarioBoletoId };

            return Execute<string>("SaveBeneficiariosBoletoAnuidade", model, (unit) =>
           {
               var repAnuidade = unit.GetRepAnuidade();
               var repBeneficiariosBoletoAnuidade = unit.GetRepBeneficiariosBoletoAnuidade();

               // Builds the query of active boleto links for this fee. It is only counted after
               // the fee's existence is confirmed.
               var isBeneficiariosBoletoAnuidade = repBeneficiariosBoletoAnuidade.GetListBeneficiariosBoletoByAnuidadeId(model.anuidadeId).Where(x => x.StatusAtivo == true);

               if (repAnuidade.Any(x => x.Id == model.anuidadeId) == false)
               {
                   return UMessage.SendMessage("Anuidade inválida", UMessageType.Error);
               }

               // Only one active boleto beneficiary is allowed per fee. A second save is rejected
               // rather than replacing the first.
               if (isBeneficiariosBoletoAnuidade.Count() > 0)
               {
                   return UMessage.SendMessage("Beneficiario boleto já foi cadastrado.", UMessageType.Error);
               }

               // This entity is only used to pass its two ids to the save call. StatusAtivo is not
               // handed on.
               var beneficiariosBoletoAnuidade = new BeneficiariosBoletoAnuidade()
               {
                   AnuidadeId = model.anuidadeId,
                   BeneficiarioBoletoId = model.beneficiarioBoletoId,
                   StatusAtivo = true
               };

               return repBeneficiariosBoletoAnuidade.BeneficiariosBoletoAnuidadeSave(beneficiariosBoletoAnuidade.AnuidadeId, beneficiariosBoletoAnuidade.BeneficiarioBoletoId);
           });
        }

        public string SaveBeneficiariosBoletoEvento(int eventoId, int beneficiarioBoletoId)
        {
            var model = new { eventoId, beneficiarioBoletoId };

            return Execute<string>("SaveBeneficiariosBoletoEvento", model, (unit) =>
           {
               var eventoDomain = unit.GetEventoDomain();

               // Unlike the annual-fee version, this makes no check that the event exists or
               // already has an active boleto link. It passes 0 as the third argument, where
               // SaveBeneficiariosCartaoEvento passes 1.
               return unit.GetRepBeneficiariosBoletoEvento().BeneficiariosBoletoEventoSave(model.eventoId, model.beneficiarioBoletoId, 0);
           });
        }

        public string SaveBeneficiariosCartaoAnuidade(int anuidadeId, int beneficiarioCartaoId)
        {
            var model = new { anuidadeId, beneficiarioCartaoId };

            return Execute<string>("SaveBeneficiariosCartaoAnuidade", model, (unit) =>
           {
               var repAnuidade = unit.GetRepAnuidade();
               var repBeneficiariosCartaoAnuidade = unit.GetRepBeneficiariosCartaoAnuidade();

               // Mirrors the boleto version: the fee must exist, and at most one active card
               // beneficiary may be linked to it.
               var isBeneficiariosCartaoAnuidade = repBeneficiariosCartaoAnuidade.GetListBeneficiariosCartaoByAnuidadeId(model.anuidadeId).Where(x => x.StatusAtivo == true);

               if (repAnuidade.Any(x => x.Id == model.anuidadeId) == false)
               {
                   return UMessage.SendMessage("Anuidade inválida", UMessageType.Error);
               }

               if (isBeneficiariosCartaoAnuidade.Count() > 0)
               {
                   return UMessage.SendMessage("Beneficiario cartão já foi cadastrado.", UMessageType.Error);
               }

               // Only AnuidadeId and BeneficiarioCartaoId of this entity reach the repository.
               var beneficiariosCartaoAnuidade = new BeneficiariosCartaoAnuidade()
               {
                   AnuidadeId = model.anuidadeId,
                   BeneficiarioCartaoId = model.beneficiarioCartaoId,
                   StatusAtivo = true
               };

               return repBeneficiariosCartaoAnuidade.BeneficiariosCartaoAnuidadeSave(beneficiariosCartaoAnuidade.AnuidadeId, beneficiariosCartaoAnuidade.BeneficiarioCartaoId);
           });
        }

        public string SaveBeneficiariosCartaoEvento(int eventoId, int beneficiarioCartaoId)
        {
            var model = new { eventoId, beneficiarioCartaoId };

            return Execute<string>("SaveBeneficiariosCartaoEvento", model, (unit) =>
           {
               var eventoDomain = unit.GetEventoDomain();

               // No existence or duplicate check is made before delegating; the repository decides
               // the outcome.
               return unit.GetRepBeneficiariosCartaoEvento().BeneficiariosCartaoEventoSave(model.eventoId, model.beneficiarioCartaoId, 1);
           });
        }

        public string SaveBeneficiarioBoletoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioBoletoAnuidadeId)
        {
            var model = new { anuidadeGeradaId, beneficiarioBoletoAnuidadeId };

            return Execute<string>("SaveBeneficiarioBoletoAnuidadeGeradaStatus", model, (unit) =>
           {
               // Delegates directly with both ids, without checking that either exists.
               return unit.GetRepBeneficiarioBoletoAnuidadeGeradaStatus().BeneficiarioBoletoAnuidadeGeradaStatusSave(model.anuidadeGeradaId, model.beneficiarioBoletoAnuidadeId);
           });
        }

        public string SaveBeneficiarioCartaoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioCartaoAnuidadeId)
        {
            var model = new { anuidadeGeradaId, beneficiarioCartaoAnuidadeId };

            return Execute<string>("SaveBeneficiarioCartaoAnuidadeGeradaStatus", model, (unit) =>
            {
                // Delegates directly with both ids, without checking that either exists.
                return unit.GetRepBeneficiarioCartaoAnuidadeGeradaStatus().BeneficiarioCartaoAnuidadeGeradaStatusSave(model.anuidadeGeradaId, model.beneficiarioCartaoAnuidadeId);
            });
        }

        public string SaveBeneficiarioBoletoInscricaoStatus(int InscricaoId, int beneficiarioBoletoEventoId)
        {
            var model = new { InscricaoId, beneficiarioBoletoEventoId };

            return Execute<string>("SaveBeneficiarioBoletoInscricaoStatus", model, (unit) =>
           {
               // The boleto variant loads the registration with its includes and passes the
               // entity, while the card variant below passes only the registration id.
               return unit.GetRepBeneficiarioBoletoInscricaoStatus().BeneficiarioBoletoInscricaoStatusSave(unit.GetRepInscricao().GetInscricaoByIdWithInclude(model.InscricaoId), model.beneficiarioBoletoEventoId);
           });
        }

        public string SaveBeneficiarioCartaoInscricaoStatus(int InscricaoId, int beneficiarioCartaoEventoId)
        {
            var model = new { InscricaoId, beneficiarioCartaoEventoId };

            return Execute<string>("SaveBeneficiarioCartaoInscricaoStatus", model, (unit) =>
            {
                // Only the id is passed; any lookup is left to the repository.
                return unit.GetRepBeneficiarioCartaoInscricaoStatus().BeneficiarioCartaoInscricaoStatusSave(model.InscricaoId, model.beneficiarioCartaoEventoId);
            });
        }

        public EnderecoModel GetEnderecoDeCobrancaByUsuarioId(int usuarioId)
        {
            return Execute<EnderecoModel>("GetEnderecoDeCobrancaByUsuarioId", usuarioId, (unit) =>
               {
                   // A non-positive id returns an empty EnderecoModel without querying. Otherwise
                   // the repository's result is converted.
                   return usuarioId > 0 ? ServiceUtils.ConvertChilds<EnderecoModel>(unit.GetRepEndereco().GetEnderecoDeCobrancaByUsuarioId(usuarioId)) : new EnderecoModel();
               });
        }


        public List<FaculdadeModel> GetAllFaculdade()
        {
            return Execute("GetAllFaculdade", null, (unit) =>
            {
                // Returns every faculty, sorted by Descricao, with no paging.
                return ServiceUtils.ConvertChilds<List<FaculdadeModel>>(unit.GetRepFaculdade().GetAll().OrderBy(x => x.Descricao));
            });
        }

        public ListModel<FaculdadeModel> GetAllFaculdades(ListModel model)
        {
            return Execute<ListModel<FaculdadeModel>>("GetAllFaculdades", model, (unit) =>
            {
                // The paged variant does no ordering of its own before handing the request model
                // to GetResultModel.
                return new UDataTable<Faculdade, FaculdadeModel>(unit.GetRepFaculdade().GetAll(), 25).GetResultModel(model, unit, false);
            });
        }
    }
}
