/*
 * Serves annuity, event and resident-document requests, mostly by handing an operation name, its
 * arguments and a lambda to Execute, which gives the lambda a UnitOfWork; the lambda takes
 * repositories or domain objects from that unit and turns entities into models with ConvertChilds.
 * The transfer flow spans several methods: the filtered transfer listings drop records flagged
 * ProcessandoRepasseFebrasgo, StartProcessoRepasseAnuidadeGerada sets that flag, and
 * GenerateArquivoFebrasgoXml starts XML generation without waiting for it. The field _test is
 * shared: GenerateArquivoFebrasgoXml sets it to true and GetAnuidadeGeradaFiltroViewModel passes
 * it to CaltevoServiceBusiness. Resident uploads go through GravaDocumentoResidente and SaveFile,
 * and ValidaArquivoResidente records the review and emails the user.
 */
using System.IO;
using Business;
using Business.Domain;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Evento;
using Dapper;
using SgunModels.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        #region Anuidade Categoria

        public List<AnuidadeCategoriaPrazoModel> GetListAnuidadeCategoriaPrazo(int categoria, int anuidadeId)
        {
            return Execute("GetListAnuidadeCategoriaPrazo", new { categoria, anuidadeId }, unit =>
            {
                RepAnuidadeCategoriaPrazo repAnuidadeCategoriaPrazo = unit.GetRepAnuidadeCategoriaPrazo();
                // Both ids must be positive; if either is zero or negative, the repository is not
                // queried and an empty list is returned.
                if (anuidadeId > 0 && categoria > 0)
                {
                    return repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazo(categoria, anuidadeId).ToList().ConvertChilds<List<AnuidadeCategoriaPrazoModel>>();
                }
                return new List<AnuidadeCategoriaPrazoModel>();
            });

        }

        public List<AnuidadeCategoriaPrazoModel> GetAllAnuidadeCategoriaPrazoByAnuidadeId(int anuidadeId)
        {
            return Execute("GetAllAnuidadeCategoriaPrazoByAnuidadeId", anuidadeId, unit =>
            {
                RepAnuidadeCategoriaPrazo repAnuidadeCategoriaPrazo = unit.GetRepAnuidadeCategoriaPrazo();
                if (anuidadeId > 0)
                {
                    return repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazoByAnuidadeId(anuidadeId).ToList().ConvertChilds<List<AnuidadeCategoriaPrazoModel>>();
                }
                return new List<AnuidadeCategoriaPrazoModel>();
            });

        }

        public List<AnuidadeCategoriaPrazoModel> GetAllAnuidadeCategoriaPrazoByAno(int ano)
        {
            return Execute("GetAllAnuidadeCategoriaPrazoByAno", ano, unit =>
            {
                RepAnuidadeCategoriaPrazo repAnuidadeCategoriaPrazo = unit.GetRepAnuidadeCategoriaPrazo();
                if (ano > 0)
                {
                    // Unlike the other category-deadline lookups, this one passes the unit to
                    // ConvertChilds.
                    return repAnuidadeCategoriaPrazo.GetListAnuidadeCategoriaPrazoByAno(ano).ToList().ConvertChilds<List<AnuidadeCategoriaPrazoModel>>(unit);
                }
                return new List<AnuidadeCategoriaPrazoModel>();
            });

        }
        #endregion

        #region GetAnuidadeGerada
        public AnuidadeGeradaModel GetAnuidadeGeradaById(int id)
        {
            return Execute("GetAnuidadeGeradaById", id, unit =>
            {
                // The entity is fetched before the id is checked, so the lookup runs for any id;
                // for an id of zero or less the fetched entity is ignored and an empty model is
                // returned.
                AnuidadeGerada anuidadeGerada = unit.GetRepAnuidadeGerada().GetAnuidadeGeradaById(id);
                if (id > 0)
                {
                    return anuidadeGerada.ConvertChilds<AnuidadeGeradaModel>(unit);
                }
                return new AnuidadeGeradaModel();
            });
        }

        public List<AnuidadeGeradaModel> GetListAnuidadeGeradaByUsuarioId(int usuarioId)
        {
            return Execute("GetListAnuidadeGeradaByUsuarioId", usuarioId, unit =>
            {
                RepAnuidadeGerada repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                if (usuarioId > 0)
                {
                    return repAnuidadeGerada.GetListAnuidadeGeradaByUsuarioId(usuarioId).ToList().ConvertChilds<List<AnuidadeGeradaModel>>();
                }
                return new List<AnuidadeGeradaModel>();
            });
        }

        public List<AnuidadeGeradaModel> GetListAnuidadeGeradaByAnuidadeId(int anuidadeId)
        {
            return Execute("GetListAnuidadeGeradaByAnuidadeId", anuidadeId, unit =>
            {
                RepAnuidadeGerada repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                if (anuidadeId > 0)
                {
                    // The repository is called with a true flag here, which the other by-id
                    // lookups do not pass.
                    return repAnuidadeGerada.GetListAnuidadeGeradaByAnuidadeId(anuidadeId, true).ToList().ConvertChilds<List<AnuidadeGeradaModel>>();
                }
                return new List<AnuidadeGeradaModel>();
            });
        }

        #endregion

        #region Anuidade FEBASGO

        public List<AnuidadeGeradaModel> GetListAnuidadeGeradaComPendenciaRepasseFebrasgo()
        {
            // No arguments exist, so null goes to Execute as the logged parameter.
            return Execute("GetListAnuidadeGeradaComPendenciaRepasseFebrasgo", null, unit =>
            {
                RepAnuidadeGerada repAnuidadeGerada = unit.GetRepAnuidadeGerada();

                return repAnuidadeGerada.GetListAnuidadeGeradaComPendenciaRepasseFebrasgo().ToList().ConvertChilds<List<AnuidadeGeradaModel>>();
            });
        }
        #endregion

        #region Exportar Excel

        public string ExportLoteAnuidadesParaExcel(string path, int anuidadeId)
        {
            return Execute("ExportLoteAnuidadesParaExcel", new { path, anuidadeId }, unit =>
            {
                var repAnuidadeDomain = unit.GetAnuidadeDomain();
                // With an empty path or a non-positive id, nothing is exported and the
                // required-field message is returned, wrapped by SendSuccess.
                if (!string.IsNullOrEmpty(path) && anuidadeId > 0)
                {
                    return repAnuidadeDomain.ExportarLoteAnuidadesParaExcel(path, anuidadeId);
                }
                return UMessage.SendSuccess("é obrigatório informar o caminho do arquivo e o id da anuidade");

            });
        }

        #endregion Exportar Excel

        #region Repasse

        public string GenerateArquivoFebrasgoXml(string localPath, string hostPath, string folder, IEnumerable<int> model)
        {

            // AsyncExecute wraps Execute so it can be started with BeginInvoke; the call returns
            // at once, and this method returns the wait message before the file has been produced.
            AsyncExecute asyncCaller = new AsyncExecute(Execute);
            // The shared _test field is set to true on every call and stays set for later calls on
            // this instance, including GetAnuidadeGeradaFiltroViewModel.
            _test = true;
            // Both the callback and the state are null, so nothing collects the lambda's message
            // or any exception it raises; the ids in model are enumerated by ToList only when the
            // background work runs.
            asyncCaller.BeginInvoke("GenerateArquivoFebrasgoXml", model, unit =>
            {
                unit.GetAnuidadeDomain().PopulaListaRepasseFebrasgoXml(model.ToList(), localPath, hostPath, folder);
                return UMessage.SendSuccess("Aguarde enquanto o arquivo está sendo processado");
            }, null, null);

            return UMessage.SendSuccess("Aguarde enquanto o arquivo está sendo processado");

        }

        public string RegenerateRepasseFebrasgo(string localPath, string hostPath, string folder, int model)
        {
            try
            {
                // This method creates and disposes its own UnitOfWork instead of going through
                // Execute, so its errors are handled by the catch below.
                using (UnitOfWork unit = new UnitOfWork())
                {
                    var msg = unit.GetAnuidadeDomain().RegenerateRepasse(model, localPath, hostPath, folder);
                    return UMessage.SendSuccess("Arquivo gerado com sucessso.\n" + msg);
                }
            }
            catch (Exception e)
            {
                // Any exception is turned into a message built from its text rather than being
                // thrown to the caller.
                return UMessage.SendMessage(e.Message);
            }
        }
        #endregion

        #region Lista de Presença

        public List<EventoCategoriaPrazoModel> GetListEventoCategoriaPrazoByEventoId(int eventoId)
        {
            return Execute("GetListEventoCategoriaPrazoByEventoId", eventoId, unit =>
            {
                RepEventoCategoriaPrazo repEventoCategoriaPrazoDomain = unit.GetRepEventoCategoriaPrazo();

                if (eventoId > 0)
                {
                    return
                        repEventoCategoriaPrazoDomain.GetListEventoCategoriaPrazoByEventoId(eventoId).ToList().ConvertChilds<List<EventoCategoriaPrazoModel>>();
                }

                return new List<EventoCategoriaPrazoModel>();
            });
        }

        public AssociadosNaoAssociadosModel GetListEventoAssociadoNaoAssociadoByEventoId(int eventoId)
        {
            return Execute("GetListEventoAssociadoNaoAssociadoByEventoId", eventoId, unit =>
            {
                RepEventoCategoriaPrazo repEventoCategoriaPrazoDomain = unit.GetRepEventoCategoriaPrazo();
                // The category selection is not materialized here; Contains below checks each
                // associate's and non-associate's Id against the categories of the event's
                // deadlines.
                var categorias = repEventoCategoriaPrazoDomain.GetListEventoCategoriaPrazoByEventoId(eventoId).Select(x => x.Categoria);

                var repBaseUserAssociadoDomain = unit.GetAssociados();
                var repBaseUserNaoAssociadoDomain = unit.GetNaoAssociados();

                return new AssociadosNaoAssociadosModel
                {

                    Associados = repBaseUserAssociadoDomain.Where(x => categorias.Contains(x.Id)).ToList().ConvertChilds<List<AssociadoModel>>(),
                    NaoAssociados = repBaseUserNaoAssociadoDomain.Where(x => categorias.Contains(x.Id)).ToList().ConvertChilds<List<NaoAssociadoModel>>()
                };

            });
        }

        public string GenerateListaPresenca(string path, int eventoId)
        {
            return Execute("GenerateListaPresenca", eventoId, unit =>
            {
                var repEventoDomain = unit.GetEventoDomain();
                // A missing path or a non-positive event id returns the required-field message
                // instead of generating the list.
                if (!string.IsNullOrEmpty(path) && eventoId > 0)
                {
                    return repEventoDomain.GerarListaPresenca(path, eventoId);
                }
                return UMessage.SendSuccess("é obrigatório informar o caminho do arquivo e o id do evento");
            });
        }

        #endregion Lista de Presença

        #region AnuidadeGeradaFiltro

        public AnuidadeGeradaFiltroViewModel GetAnuidadeGeradaFiltroViewModel()
        {
            return Execute("GetAnuidadeGeradaFiltroViewModel", null, unit =>
            {
                var result = new AnuidadeGeradaFiltroViewModel();
                RepAnuidade repAnuidade = unit.GetRepAnuidade();
                RepRegional repRegional = unit.GetRepRegional();
                // Builds the options for the generated-annuity filter: annuity years, associate
                // categories and regions.
                result.AnoAnuidade = repAnuidade.GetListAnoAnuidade();
                // The categories come from a new CaltevoServiceBusiness built with the shared
                // _test flag.
                result.CategoriaAssociado = new CaltevoServiceBusiness(_test).GetAllAssociados();
                result.Regional = repRegional.GetAll().ToList().ConvertChilds<List<RegionalModel>>();
                return result;
            });
        }
        #endregion AnuidadeGeradaFiltro

        #region AnuidadeGeradaList

        public string DeleteAnuidadeGerada(int model)
        {
            return Execute("DeleteAnuidadeGerada", model, unit =>
            {
                // A false result from the domain Delete becomes the error message produced by
                // SendErrors, and true becomes the success text.
                return !unit.GetAnuidadeDomain().Delete(model) ? UMessage.SendErrors() : UMessage.SendSuccess("Anuidade excluida com sucesso!");
            });
        }

        public string DeleteListAnuidadeGerada(int[] model)
        {
            return Execute("DeleteListAnuidadeGerada", model, unit =>
            {
                // Same pattern as the single delete, with the whole id array passed to one domain
                // Delete call.
                return !unit.GetAnuidadeDomain().Delete(model) ? UMessage.SendErrors() : UMessage.SendSuccess("Anuidades excluidas com sucesso!");
            });
        }

        public ListModel<ListaAnuidadeGeradaModel> GetAllAnuidadeGeradaByFilter(ListModelWithFilter<AnuidadeGeradaFiltroModel> model)
        {
            return Execute("GetAllAnuidadeGeradaByFilter", model, unit =>
            {
                // The filters are applied from the inside out: year on all generated annuities,
                // then region, then associate category, and finally Search on the CPF/CNPJ text.
                var search = AnuidadeGeradaQuery.Search(
                    AnuidadeGeradaQuery.ByCategoriaAssociado(
                        AnuidadeGeradaQuery.ByRegional(
                            AnuidadeGeradaQuery.FromYear(unit.GetRepAnuidadeGerada().GetAll(), model.Filtro.AnoAnuidade),
                                                  model.Filtro.RegionalId), model.Filtro.CategoriaAssociado), model.Filtro.CpfCnpj);

                // UDataTable is given the filtered source and the constant 25, and GetResultModel
                // builds the page from the request model.
                return new UDataTable<AnuidadeGerada, ListaAnuidadeGeradaModel>(search, 25).GetResultModel(model, unit);
            });
        }
        #endregion AnuidadeGeradaList

        #region AnuidadeGeradaListRepasse

        public string GetIdsAnuidadeGeradaByFilter(ListModelWithFilter<AnuidadeGeradaFiltroModel> model)
        {
            return Execute("GetIdsAnuidadeGeradaByFilter", model, unit =>
            {

                var search = AnuidadeGeradaQuery.Search(
                    AnuidadeGeradaQuery.ByCategoriaAssociado(
                        AnuidadeGeradaQuery.ByRegional(
                            AnuidadeGeradaQuery.FromYear(unit.GetRepAnuidadeGerada().GetAll(), model.Filtro.AnoAnuidade),
                                                  model.Filtro.RegionalId), model.Filtro.CategoriaAssociado), model.Filtro.CpfCnpj);

                // Uses the same filter chain as GetAllAnuidadeGeradaByFilter but returns every
                // matching id as a raw JSON array, not wrapped by UMessage.
                return search.Select(x => x.Id).ToArray().ToJson();

            });
        }

        public ListModel<ListRepasseModel> GetAllAnuidadeGeradaToRepasseByFilter(ListModelWithFilter<AnuidadeGeradaFiltroModel> model)
        {
            return Execute("GetAllAnuidadeGeradaToRepasseByFilter", model, unit =>
            {
                // Starts from the annuities of every pending status, then keeps those
                // WithRepasse(false) and OnlyFinalizadas select, drops any already flagged
                // ProcessandoRepasseFebrasgo, and applies the same year, region, category and
                // CPF/CNPJ filters as the plain listing.
                var search = AnuidadeGeradaQuery.Search(
                    AnuidadeGeradaQuery.ByCategoriaAssociado(
                        AnuidadeGeradaQuery.ByRegional(
                            AnuidadeGeradaQuery.FromYear(
                                AnuidadeGeradaQuery.OnlyFinalizadas(
                                    AnuidadeGeradaQuery.WithRepasse(
                                        unit.GetRepAnuidadeGerada().GetAllByPendencia(AnuidadeRepassePendencia.Todos), false)).Where(x => !x.ProcessandoRepasseFebrasgo),
                                model.Filtro.AnoAnuidade),
                                                  model.Filtro.RegionalId), model.Filtro.CategoriaAssociado), model.Filtro.CpfCnpj);

                return new UDataTable<AnuidadeGerada, ListRepasseModel>(search, 25).GetResultModel(model, unit);
            });

        }

        public string GetIdsAnuidadeGeradaToRepasseByFilter(ListModelWithFilter<AnuidadeGeradaFiltroModel> model)
        {

            return Execute("GetIdsAnuidadeGeradaToRepasseByFilter", model, unit =>
            {

                unit.GetRepAnuidadeGerada();
                var filtro = model.Filtro;
                // The source is built with the same chain as
                // GetAllAnuidadeGeradaToRepasseByFilter, so the ids returned here are those that
                // listing can show.
                var search = new UDataTable<AnuidadeGerada, AnuidadeGeradaModel>(AnuidadeGeradaQuery.Search(
                    AnuidadeGeradaQuery.ByCategoriaAssociado(
                        AnuidadeGeradaQuery.ByRegional(
                            AnuidadeGeradaQuery.FromYear(
                                AnuidadeGeradaQuery.OnlyFinalizadas(
                                    AnuidadeGeradaQuery.WithRepasse(
                                        unit.GetRepAnuidadeGerada().GetAllByPendencia(AnuidadeRepassePendencia.Todos), false)).Where(x => !x.ProcessandoRepasseFebrasgo),
                                filtro.AnoAnuidade),
                                                  filtro.RegionalId), filtro.CategoriaAssociado), filtro.CpfCnpj), 25);

                // The paging fields are zeroed before ProcessSource, so the caller's page position
                // is not carried into it; the model passed in by the caller is changed in place.
                model.RowsDisplay = 0;
                model.RowStart = 0;
                var query = search.ProcessSource(model).Select(x => x.Id).ToArray();
                // Unlike GetIdsAnuidadeGeradaByFilter, the id array is wrapped in a success
                // message.
                return UMessage.SendSuccess(query);

            });
        }

        public string StartProcessoRepasseAnuidadeGerada(int[] model)
        {
            return Execute("StartProcessoRepasseAnuidadeGerada", model, unit =>
            {
                var repAnuidadeGerada = unit.GetRepAnuidadeGerada();

                // Only records whose id is in model and whose user has CrmUf equal to "SP" are
                // flagged; other ids are skipped without any error, and the flag then keeps them
                // out of the transfer listings above.
                repAnuidadeGerada.Update(repAnuidadeGerada.Where(x => model.Contains(x.Id) && x.Usuario.CrmUf == "SP").ToList(), x =>
                {
                    x.ProcessandoRepasseFebrasgo = true;
                });
                // The flag changes reach the database only through this SaveChanges call.
                repAnuidadeGerada.SaveChanges();
                return UMessage.SendSuccess("Processo iniciado com sucesso");
            });
        }


        #endregion AnuidadeGeradaListRepasse

        #region ListArquivosFebrasgo

        public ListModel<RepasseFebrasgoXmlModel> GetAllArquivosFebrasgo(ListModel model)
        {
            // Null is given to Execute as the logged parameter, even though a paging model is
            // passed in.
            return Execute("GetAllArquivosFebrasgo", null, unit =>
            {
                var repRepasseFebrasgoXml = unit.GetRepRepasseFebrasgoXml();
                // Only transfer files whose DataLog is null or empty are listed, with their
                // generated annuities included.
                var listaRepasse = repRepasseFebrasgoXml.Include("AnuidadeGerada").Where(x => x.DataLog == "" || x.DataLog == null);
                var listModel = new UDataTable<RepasseFebrasgoXml, RepasseFebrasgoXmlModel>(listaRepasse, 25)
                          .GetResultModel(model, unit);

                // After paging, each row's AnuidadeGerada is filled by looking its id up again in
                // the unpaged query; First throws if no record with that id is found.
                listModel.List.ForEach(x => x.AnuidadeGerada = listaRepasse.First(y => x.Id == y.Id).AnuidadeGerada.ConvertChilds<IList<AnuidadeGeradaModel>>(unit));
                return listModel;
            });
        }

        #endregion ListArquivosFebrasgo



        #region Documento Residente USP

        public string GravaDocumentoResidente(GravaDocumentoResidenteModel model, string path)
        {

            // Only the login, year, user id and first extension are copied, so the file buffers
            // are not part of the object given to Execute.
            GravaDocumentoResidenteModel resultModel = new GravaDocumentoResidenteModel
            {
                UsuarioLogin = model.UsuarioLogin,
                Ano = model.Ano,
                UsuarioId = model.UsuarioId,
                Extension = model.Extension
            };

            // These locals stay null for any buffer that is not sent, and GravaPathDocumento
            // receives them as they stand.
            string pathDocumento = null, pathDocumento2 = null, pathDocumento3 = null;


            return Execute("GravaDocumentoResidente", resultModel, unit =>
            {

                #region Cria Diretório Caso não exista
                string newPath = $@"/Arquivos/DocumentosResidentes/{model.Ano}";

                // The year folder is created before the user id is checked, so a request with
                // UsuarioId 0 still creates it.
                if (!Directory.Exists(path + newPath))
                {
                    Directory.CreateDirectory(path + newPath);
                }
                #endregion Cria Diretório Caso não exista

                var repUsuarioDomain = unit.GetUsuarioDomain();

                if (model.UsuarioId == 0)
                {
                    return UMessage.SendSuccess("É obrigatório informar o Id do usuário");
                }

                var usuario = repUsuarioDomain.repUsuario.GetUsuarioById(model.UsuarioId);

                // The stored login must match the one sent; on a mismatch the message is sent with
                // -1 and no file is written.
                if (usuario == null || usuario.Login != model.UsuarioLogin)
                {
                    return UMessage.SendSuccess(new object[]
                    { "Usuário inválido! Atualize a página e tente novamente.", -1 });
                }

                // The format uses "hh", a 12-hour clock with no AM/PM marker, so 14:05:09 and
                // 02:05:09 both yield "020509"; the index suffix added in SaveFile keeps the up to
                // three files of one call apart.
                string fileName = $"Login{usuario.Login}-{DateTime.Now.ToString("ddMMyyyy-hhmmss")}";

                if (model.Buffer != null)
                {
                    // Each non-null buffer is saved with its own extension and the index "1", "2"
                    // or "3".
                    pathDocumento = SaveFile(path, newPath, fileName, model.Buffer, model.Extension, model.Ano, "1");
                }
                if (model.Buffer2 != null)
                {
                    pathDocumento2 = SaveFile(path, newPath, fileName, model.Buffer2, model.Extension2, model.Ano, "2");
                }
                if (model.Buffer3 != null)
                {
                    pathDocumento3 = SaveFile(path, newPath, fileName, model.Buffer3, model.Extension3, model.Ano, "3");
                }

                // The audit fields are set on the loaded user before GravaPathDocumento stores it
                // along with the paths.
                usuario.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                usuario.DataAlteracao = DateTime.Now;
                return repUsuarioDomain.GravaPathDocumento(usuario, pathDocumento, pathDocumento2, pathDocumento3);
            });
        }

        private string SaveFile(string path, string newPath, string fileName, byte[] buffer, string extension, int ano, string index)
        {
            // For a file name "LoginX-T", index "2" and extension ".pdf", the file is written to
            // path + newPath + "/LoginX-T-2.pdf".
            string pathDocumento = $@"{path + newPath}/{fileName + "-" + index}{extension}";
            string diretorio = Path.GetFullPath(path + newPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The full path's directory must equal the target folder, compared without regard to
            // case; an extension holding separators or ".." that moves the file out of that folder
            // raises ArgumentException.
            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(pathDocumento)), diretorio, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nome de arquivo inválido.", nameof(extension));
            }
            // A null extension is treated as empty, and the lowercased extension must be in
            // ExtensoesDocumento or ArgumentException is raised.
            if (!ExtensoesDocumento.Contains((extension ?? string.Empty).ToLower()))
            {
                throw new ArgumentException("Arquivo com formato inválido.", nameof(extension));
            }
            MemoryStream memoryStream = new MemoryStream(buffer);
            // FileMode.Create overwrites any file with the same name in the folder.
            FileStream outStream = new FileStream(pathDocumento, FileMode.Create);
            memoryStream.WriteTo(outStream);
            memoryStream.Close();
            outStream.Close();
            outStream.Dispose();
            // The returned path is relative to the site root, not the physical path the file was
            // written to.
            return $@"/Arquivos/DocumentosResidentes/{ano}/{fileName + "-" + index}{extension}";

        }

        public bool DocumentoAprovado(int usuarioId)
        {
            return Execute("DocumentoAprovado", usuarioId, unit =>
            {
                // The domain result is a bool despite the variable name and is returned as it
                // stands.
                var umessage = unit.GetUsuarioDomain().DocumentoAprovado(usuarioId);

                return umessage;
            });
        }

        public bool ResidenteEnviouDocumento(int usuarioId)
        {
            return Execute("ResidenteEnviouDocumento", usuarioId, unit =>
            {
                // As with DocumentoAprovado, the domain's bool is passed straight through.
                var umessage = unit.GetUsuarioDomain().ResidenteEnviouDocumento(usuarioId);

                return umessage;
            });
        }

        public string ValidaArquivoResidente(int usuarioId, string motivoReprovacao, int usuarioLogadoId, string atendente = null)
        {
            // Only the user id and the rejection reason go to Execute as the logged parameter.
            return Execute("ValidaArquivoResidente", new { usuarioId, motivoReprovacao }, unit =>
            {
                Data.Entities.Usuario usuario = unit.GetUsuarioDomain().repUsuario.GetUsuarioById(usuarioId);

                if (usuario != null)
                {
                    // The review fields are set on the user's resident record before the domain
                    // call, so ValidaArquivoResidente receives the user with the status already
                    // set to 1, the review time and the reason.
                    usuario.UsuarioResidente.StatusAvaliacaoDocumento = 1;
                    usuario.UsuarioResidente.DataAproveitamentoDocumento = DateTime.Now;
                    usuario.UsuarioResidente.MotivoReprovacao = motivoReprovacao;
                    usuario.LastModifiedByUsuarioId = usuarioLogadoId;
                    usuario.DataAlteracao = DateTime.Now;
                    var returnValidaArquivoResidente = unit.GetUsuarioDomain().ValidaArquivoResidente(usuario, motivoReprovacao, usuarioLogadoId);

                    // The email is sent after the domain call, whatever that call returned.
                    SendMailToUser(usuario, motivoReprovacao, unit);

                    return returnValidaArquivoResidente;
                }
                // An unknown user id yields this message and no email.
                return UMessage.SendMessage("Id de Usuário Inválido");
            });
        }

        private void SendMailToUser(Data.Entities.Usuario usuario, string motivoReprovacao, UnitOfWork unit)
        {
            // All the user's email addresses are joined with ";" into one recipient string; a user
            // with no addresses gets no email.
            string emails = string.Join(";", usuario.Emails.Select(x => x.Descricao));
            if (!string.IsNullOrEmpty(emails))
            {
                new EmailUsuario(emails, usuario.Nome).EnviarValidacaoGarnezo(motivoReprovacao);
            }
        }
        #endregion
    }
}
