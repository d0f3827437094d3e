/*
 * Service operations of the business class, each run through Execute with an operation name, the
 * input and a lambda that takes a unit object from which repositories are obtained. They cover
 * three areas. One is requests to change login or category, which only send notification emails to
 * the editors listed in configuration. Another is saving residence data. The rest is reading and
 * saving applications, the service methods linked to them, regionals with their cities, and
 * associate and non-associate lists. Most write paths persist with SaveChanges and then answer
 * with a UMessage string, checking UError where the repository reports problems there instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Utils;
using Business;
using CaltevoModels.Models;
using SgunModels.Models;
using Data.Entities;
using Business.Repositories;
using System.Reflection;
using Data.Entities.Evento;

namespace WebServiceBusiness
{
    public partial class CaltevoServiceBusiness
    {
        /// <summary>
        /// Asks for a login change without applying it: the new login is checked for clashes, then
        /// each configured editor gets an email naming the current user and the requested login.
        /// </summary>
        public string ChangeLoginEmail(EmailUpdateModel model)
        {
            return Execute<string>("ChangeLoginEmail", model, (unit) =>
            {
                try
                {
                    var repUsuario = unit.GetRepUsuario();

                    // The clash check comes before any lookup or email, so a taken login sends no
                    // notification at all.
                    if(repUsuario.GetUsuarioByLogin(model.UsuarioLogin) != null)
                        return UMessage.SendMessage("Já existe um usuário cadastrado com esse login.", UMessageType.Warning);
                    
                    var usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                    // The setting is split on commas with no trimming, so "admin,gestor" gives two
                    // lookups, while "admin, gestor" looks up " gestor" with its leading space.
                    var usuariosDestinos = UAppSettings.GetSetting("UsuariosAcessoEdicao").Split(',').Select(x => x);

                    foreach (var item in usuariosDestinos)
                    {
                        var usuarioDestino = repUsuario.GetUsuarioByLogin(item);

                        // Only the editor's first registered email is used; an editor with no
                        // email makes First throw, which the catch turns into the generic error,
                        // while emails already sent to earlier editors stay sent.
                        var email = new EmailUsuario(usuarioDestino.Emails.First().Descricao, usuarioDestino.Nome);
                        email.EnviarNotificacaoTrocaLogin(usuario, model.UsuarioLogin);
                    }                           
                    
                    return UMessage.SendMessage("Sua solicitação foi enviada com sucesso. Aguarde a aprovação do administrador.", UMessageType.Success);
                }
                catch(Exception)
                {
                    // The exception detail is dropped here; the caller only sees the generic
                    // message.
                    return UMessage.SendMessage("Ocorreu um erro interno no servidor.", UMessageType.Error);
                }

            });
        }

        /// <summary>
        /// Same notification loop as the login change, but with no clash check, and it sends the
        /// free text from TextoTrocaCategoria.
        /// </summary>
        public string ChangeCategoryEmail(EmailUpdateModel model)
        {
            return Execute<string>("ChangeLoginEmail", model, (unit) =>
            {
                try
                {
                    var repUsuario = unit.GetRepUsuario();

                    var usuario = repUsuario.GetUsuarioById(model.UsuarioId);
                    var usuariosDestinos = UAppSettings.GetSetting("UsuariosAcessoEdicao").Split(',').Select(x => x);

                    foreach (var item in usuariosDestinos)
                    {
                        var usuarioDestino = repUsuario.GetUsuarioByLogin(item);

                        var email = new EmailUsuario(usuarioDestino.Emails.First().Descricao, usuarioDestino.Nome);
                        email.EnviarNotificacaoTrocaCategoria(usuario, model.TextoTrocaCategoria);
                    }

                    return UMessage.SendMessage("Sua solicitação foi enviada com sucesso. Aguarde a aprovação do administrador.", UMessageType.Success);
                }
                catch (Exception)
                {
                    return UMessage.SendMessage("Ocorreu um erro interno no servidor.", UMessageType.Error);
                }

            });
        }       

        /// <summary>
        /// Saves residence data for a user only when both the id and the login in the model match
        /// the stored record, so a stale page cannot write to another user.
        /// </summary>
        public string SaveResidencia(InstituicaoResidenciaModel model)
        {
            return Execute<string>("SaveResidencia", model, (unit) =>
            {
                var repUsuario = unit.GetRepUsuario();
                var instituicao = repUsuario.GetUsuarioById(model.UsuarioId);

                // A mismatch is still sent through SendSuccess, as a two-item array whose second
                // item is -1, so the caller must read that value to tell it apart from a real
                // success.
                if (instituicao == null || instituicao.Login != model.UsuarioLogin)
                    return UMessage.SendSuccess(new object[] { "Usuário inválido! Atualize a página e tente novamente.", -1 });

                // The repository reports problems through UError, which decides whether the audit
                // fields are stamped and saved.
                repUsuario.SaveResidencia(instituicao, model.Nome, model.Estado, model.Cidade);

                if (!UError.HasErrors())
                {
                    // Audit stamp: the logged-in user from the model and the server's local time.
                    instituicao.LastModifiedByUsuarioId = model.UsuarioLogadoId;
                    instituicao.DataAlteracao = DateTime.Now;
                
                    repUsuario.Update(instituicao);
                    repUsuario.SaveChanges();
                }

                // Checked again because Update or SaveChanges may add errors after the first
                // check.
                if (!UError.HasErrors())
                    return UMessage.SendSuccess("Informações de Residência salvas com sucesso!");
                else
                    return UMessage.SendErrors();
            });
        }

        /// <summary>
        /// Loads one application with its related data and maps the whole graph with ConvertChilds.
        /// </summary>
        public AplicacaoModel GetAplicacaoById(int model)
        {
            return Execute<AplicacaoModel>("GetAplicacaoById", model, (unit) =>
            {
                return unit.GetRepAplicacao().GetAplicacaoWithIncludes(model).ConvertChilds<AplicacaoModel>();
            });
        }

        /// <summary>
        /// Grid listing: the full application query is handed to UDataTable, which builds the paged
        /// ListModel from the request.
        /// </summary>
        public ListModel<AplicacaoModel> GetAllAplicacoes(ListModel model)
        {
            return Execute<ListModel<AplicacaoModel>>("GetAllAplicacoes", model, (unit) =>
            {
                var datatable = new UDataTable<Aplicacao, AplicacaoModel>(unit.GetRepAplicacao().GetAll(), 25);
                return datatable.GetResultModel(model, unit, false);
            });
        }

        public List<AplicacaoModel> GetListAplicacoes()
        {
            return Execute<List<AplicacaoModel>>("GetListAplicacoes", null, (unit) =>
            {
                return unit.GetRepAplicacao().GetAll().ToList().ConvertChilds<List<AplicacaoModel>>();
            });
        }

        /// <summary>
        /// Builds the catalog of callable operations by reflecting over the public instance methods
        /// of this class.
        /// </summary>
        public List<ServicoModel> GetServicos()
        {
            return Execute<List<ServicoModel>>("GetServicos", null, (unit) =>
            {
                MethodInfo[] methodInfos = typeof(CaltevoServiceBusiness).GetMethods(BindingFlags.Public | BindingFlags.Instance);
                // Sorting by name makes the result alphabetical, so the catalog order does not
                // depend on the order reflection returns.
                Array.Sort(methodInfos, (methodInfo1, methodInfo2) => methodInfo1.Name.CompareTo(methodInfo2.Name));
                List<ServicoModel> servicos = new List<ServicoModel>();

                foreach (var methodInfo in methodInfos)
                {
                    // Names containing "Soap" or "Json" are left out, as are the inherited object
                    // methods and Execute. The Find check keeps one entry per name, so two
                    // overloads of the same method give one item. Each entry carries this
                    // service's name and a translated label.
                    if (methodInfo.Name.IndexOf("Soap") == -1 && methodInfo.Name.IndexOf("Json") == -1 &&
                        methodInfo.Name != "Equals" &&
                        methodInfo.Name != "Execute" &&
                        methodInfo.Name != "GetHashCode" &&
                        methodInfo.Name != "GetType" &&
                        methodInfo.Name != "ToString" &&
                        servicos.Find(x => x.Metodo == methodInfo.Name) == null)
                        servicos.Add(new ServicoModel
                        {
                            Metodo = methodInfo.Name,
                            Servico = _serviceName,
                            Traducao = ServicoTraducao.Traduzir(methodInfo.Name)
                        });
                }

                return servicos.ToList();
            });
        }

        /// <summary>
        /// Flattens the services of every application into one list; a method linked to two
        /// applications appears twice.
        /// </summary>
        public List<ServicoModel> GetAllServicos()
        {
            return Execute<List<ServicoModel>>("GetAllServicos", null, (unit) =>
            {
                return unit.GetRepAplicacao().GetAll().SelectMany(x => x.Servicos).ToList().ConvertChilds<List<ServicoModel>>();
            });
        }

        /// <summary>
        /// Inserts or updates an application depending on the Id sent by the client.
        /// </summary>
        public string SaveAplicacao(AplicacaoModel model)
        {
            return Execute<string>("SaveAplicacao", model, (unit) =>
            {
                var app = model.ConvertChilds<Aplicacao>();
                var repApp = unit.GetRepAplicacao();

                // Any Id above zero is treated as an existing record; zero or a negative Id
                // inserts a new one.
                if (model.Id > 0)
                    repApp.Update(app, true);
                else
                    repApp.Add(app);

                repApp.SaveChanges();
                if (UError.HasErrors())
                    return UMessage.SendErrors();

                // The Id is read after SaveChanges, so the reply holds whatever key the save left
                // on the entity, as the second string after the message.
                return UMessage.SendSuccess(new List<string> { "Os dados da aplicacao foram salvos com sucesso.", app.Id.ToString() });
            });
        }

        #region Serviço Regional

        /// <summary>
        /// Validates, then inserts or updates a regional, replying with the message and the
        /// regional's Id as a string.
        /// </summary>
        public string SaveRegional(RegionalModel model)
        {
            return Execute<string>("SaveRegional", model, (unit) =>
            {
                var regional = model.ConvertChilds<Regional>();
                var repRegional = unit.GetRepRegional();

                // IsInvalid reports through UError instead of its return value, so the check right
                // after it is what stops an invalid regional from being saved.
                repRegional.IsInvalid(regional);
                if (UError.HasErrors())
                    return UMessage.SendErrors();

                if (model.Id > 0)
                    repRegional.Update(regional);
                else
                    repRegional.Add(regional);

                repRegional.SaveChanges();

                return UMessage.SendSuccess(new List<string> { "Os dados da regional foram salvos com sucesso.", regional.Id.ToString() });

            });
        }

        /// <summary>
        /// Builds the model by hand instead of with ConvertChilds, with cities sorted by name; a
        /// null result from GetRegional throws at the first property access.
        /// </summary>
        public RegionalModel GetRegionalById(int model)
        {
            return Execute<RegionalModel>("GetRegionalById", model, (unit) =>
            {
                var regional = unit.GetRepRegional().GetRegional(model);
                return new RegionalModel()
                {
                    Id = regional.Id,
                    Descricao = regional.Descricao,
                    Cidades = regional.Cidades.Select(x => new CidadeRegionalModel()
                    {
                        Id = x.Id,
                        Cidade = x.Cidade,
                        RegionalId = x.RegionalId
                    }).OrderBy(y => y.Cidade).ToList()
                };
            });
        }

        public ListModel<RegionalModel> GetAllRegional(ListModel model)
        {
            return Execute<ListModel<RegionalModel>>("GetAllRegional", model, (unit) =>
            {
                // Cities are loaded eagerly so that each grid row carries its regional's cities.
                var datatable = new UDataTable<Regional, RegionalModel>(unit.GetRepRegional().Include("Cidades"), 25);
                return datatable.GetResultModel(model, unit, false);
            });
        }

        public ListModel<AnuidadeModel> GetAllAnuidade(ListModel model)
        {
            return Execute<ListModel<AnuidadeModel>>("GetAllAnuidade", model, (unit) =>
            {
                var datatable = new UDataTable<Data.Entities.Anuidade.Anuidade, AnuidadeModel>(unit.GetRepAnuidade().GetAll(), 25);
                return datatable.GetResultModel(model, unit, false);
            });
        }
        

        public List<RegionalModel> GetListRegional()
        {
            return Execute<List<RegionalModel>>("GetListRegional", null, (unit) =>
            {
                // Cities are included before ToList so the conversion gets them already loaded.
                return unit.GetRepRegional().Include("Cidades").ToList().ConvertChilds<List<RegionalModel>>();
            });
        }       

        /// <summary>
        /// Adds a batch of cities to one regional and reports which were added and which were
        /// refused.
        /// </summary>
        public string SaveCidadeRegional(List<CidadeRegionalModel> model)
        {
            return Execute<string>("SaveCidadeRegional", model, (unit) =>
            {
                try
                {
                    // An empty list returns a warning without touching the database; a null list
                    // throws and ends in the generic error below.
                    if (model.Count > 0)
                    {
                        var repRegional = unit.GetRepRegional();

                        // Every item is assumed to belong to the regional of the first item; other
                        // RegionalId values are not checked.
                        var regionalId = model.First().RegionalId;

                        var regional = repRegional.GetRegional(regionalId);

                        var listCidade = model.ConvertChilds<List<CidadeRegional>>();

                        // The cities returned here are refused by name. For input A, B, C and a
                        // result of B, only A and C are added, and the reply lists "A, C" as saved
                        // and "B" as not saved.
                        var cidadesNaoSalvas = repRegional.CompareCidadeRegional(listCidade).ToList();

                        //Pegar apenas os nomes
                        var nomesCidadesRep = cidadesNaoSalvas.Select(x => x.Cidade).ToList();

                        //Filtrar apenas os nomes que não estao no rep
                        var cidadesASeremSalvas = listCidade.Where(y => !nomesCidadesRep.Contains(y.Cidade)).ToList();

                        // New cities are added to the regional's own collection, so they are saved
                        // through the Update of the regional.
                        cidadesASeremSalvas.ForEach(regional.Cidades.Add);

                        repRegional.Update(regional);
                        repRegional.SaveChanges();

                        // When some cities are refused, the reply becomes a four-item list of
                        // labels and comma-joined names instead of a single message.
                        if (cidadesNaoSalvas.Count > 0)
                            return UMessage.SendSuccess(new List<string> { "Cidades salvas:", string.Join(", ", cidadesASeremSalvas.Select(x => x.Cidade)),
                                "Cidades não salvas:", string.Join(", ", cidadesNaoSalvas.Select(x => x.Cidade)) });
                        else
                            return UMessage.SendMessage("Cidades da Regional salvas com sucesso.", UMessageType.Success);
                    }
                    else
                    {
                        return UMessage.SendMessage("É necessário incluir cidades.", UMessageType.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the email requests, the exception message is kept in UError before
                    // the generic reply.
                    UError.AddMessage(ex.Message);
                    return UMessage.SendMessage("Ocorreu um erro interno no servidor.", UMessageType.Error);
                }
            });
        }

        /// <summary>
        /// Removes one city link by its Id and saves.
        /// </summary>
        public string CidadeRegionalRemove(int model)
        {
            return Execute<string>("CidadeRegionalRemove", model, (unit) =>
            {
                var repRegional = unit.GetRepRegional();

                repRegional.RemoveCidadeRegional(model);
                repRegional.SaveChanges();

                return UMessage.SendMessage("Cidades Removida com sucesso.", UMessageType.Success);

            });
        }

        #endregion

        #region Serviço Aplicacao e Serviço

        /// <summary>
        /// Syncs an application's linked services with the list sent by the client, matching only
        /// by method name.
        /// </summary>
        public string SaveAplicacaoServico(List<AplicacaoServicoModel> model)
        {
            GetServicos();

            var appService = model.ConvertChilds<List<AplicacaoServico>>();

            return Execute<string>("SaveAplicacaoServico", model, (unit) =>
            {
                var repApp = unit.GetRepAplicacao();

                // The application comes from the first item's AplicacaoId, so an empty list throws
                // at First and all items are taken as belonging to that application.
                var app = repApp.GetAplicacaoWithIncludes(appService.First().AplicacaoId);

                // Merge when links already exist. With stored A, B and incoming B, C, C is added,
                // A is removed and B is left unchanged.
                if (app.Servicos.Any())
                {
                    appService.ForEach(x =>
                    {
                        if (app.Servicos.All(y => y.Metodo != x.Metodo))
                            app.Servicos.Add(x);
                    });

                    // ToList takes a snapshot of the links to remove before RemoveService runs, so
                    // the loop does not walk the collection while it is changed.
                    app.Servicos.Where(x => appService.All(y => y.Metodo != x.Metodo)).ToList().ForEach(x => repApp.RemoveService(app, x.Servico, x.Metodo));
                }
                else
                {
                    // With no stored links the incoming list simply becomes the collection.
                    app.Servicos = appService;
                }

                repApp.Update(app, false);
                repApp.SaveChanges();
                if (UError.HasErrors())
                    return UMessage.SendErrors();

                return UMessage.SendSuccess("Serviço salvo com sucesso.");
            });
        }

        /// <summary>
        /// Removes one service link by its Id and saves.
        /// </summary>
        public string RemoveAplicacaoServico(int model)
        {
            return Execute<string>("RemoveAplicacaoServico", model, (unit) =>
            {
                var repApp = unit.GetRepAplicacao();

                repApp.RemoveService(model);
                repApp.SaveChanges();
                return UMessage.SendSuccess("Serviço Removido com sucesso.");
            });
        }

        #endregion

        #region Serviço Associado e Não Associado

        /// <summary>
        /// Returns every associate record mapped to models.
        /// </summary>
        public List<AssociadoModel> GetAllAssociados()
        {
            return Execute<List<AssociadoModel>>("GetAllAssociados", null, (unit) =>
            {
                return unit.GetAssociados().GetAll().AsQueryable().ToList().ConvertChilds<List<AssociadoModel>>();
            });
        }

        public List<NaoAssociadoModel> GetAllNaoAssociados()
        {
            return Execute<List<NaoAssociadoModel>>("GetAllNaoAssociados", null, (unit) =>
            {
                return unit.GetNaoAssociados().GetAll().AsQueryable().ToList().ConvertChilds<List<NaoAssociadoModel>>();
            });
        }

        /// <summary>
        /// Returns both lists in one reply, loaded the same way as the two separate calls.
        /// </summary>
        public AssociadosNaoAssociadosModel GetNaoAssociadosEAssociados()
        {
            return Execute<AssociadosNaoAssociadosModel>("GetNaoAssociadosEAssociados", null, (unit) =>
            {
                var repAssociado = unit.GetAssociados();
                var repNaoAssociado = unit.GetNaoAssociados();

                return new AssociadosNaoAssociadosModel()
                {
                    Associados = repAssociado.GetAll().AsQueryable().ToList().ConvertChilds<List<AssociadoModel>>(),
                    NaoAssociados = repNaoAssociado.GetAll().AsQueryable().ToList().ConvertChilds<List<NaoAssociadoModel>>()
                };
            });
        }

        /// <summary>
        /// Same shape as the previous method, but loads through GetAll(true).
        /// </summary>
        public AssociadosNaoAssociadosModel GetCompleteListNaoAssociadosAndAssociados()
        {
            return Execute<AssociadosNaoAssociadosModel>("GetCompleteListNaoAssociadosAndAssociados", null, (unit) =>
            {
                var repAssociado = unit.GetAssociados();
                var repNaoAssociado = unit.GetNaoAssociados();

                return new AssociadosNaoAssociadosModel()
                {
                    Associados = repAssociado.GetAll(true).ToList().ConvertChilds<List<AssociadoModel>>(),
                    NaoAssociados = repNaoAssociado.GetAll(true).ToList().ConvertChilds<List<NaoAssociadoModel>>()
                };
            });
        }

        /// <summary>
        /// Returns both full lists, plus the subsets whose Ids appear as Categoria in the event's
        /// category deadlines for each association type.
        /// </summary>
        public AssociadosNaoAssociadosEventoModel GetListNaoAssociadosAndAssociadosByEvento(int eventoId)
        {
            return Execute<AssociadosNaoAssociadosEventoModel>("GetListNaoAssociadosAndAssociadosByEvento", eventoId, (unit) =>
            {
                var repAssociado = unit.GetAssociados();
                var repNaoAssociado = unit.GetNaoAssociados();
                var repEventoCategoria = unit.GetRepEventoCategoriaPrazo();

                // The deadlines are split by association type, so associates are filtered only by
                // associate rows and non-associates only by non-associate rows.
                var categoriasSocio = repEventoCategoria.GetListCategoriaPrazo(eventoId, TipoAssociacaoE.Associado);
                var categoriasNaoSocio = repEventoCategoria.GetListCategoriaPrazo(eventoId, TipoAssociacaoE.NaoAssociado);
                                
                var categoriaSocioIds = categoriasSocio.Select(x => x.Categoria);
                var categoriaNaoSocioIds = categoriasNaoSocio.Select(x => x.Categoria);
                
                return new AssociadosNaoAssociadosEventoModel
                {
                    Associados = repAssociado.GetAll(true).ToList().ConvertChilds<List<AssociadoModel>>(),
                    NaoAssociados = repNaoAssociado.GetAll(true).ToList().ConvertChilds<List<NaoAssociadoModel>>(),
                    AssociadosEvento = repAssociado.Where(x => categoriaSocioIds.Contains(x.Id)).ToList().ConvertChilds<List<AssociadoModel>>(),
                    NaoAssociadosEvento = repNaoAssociado.Where(x => categoriaNaoSocioIds.Contains(x.Id)).ToList().ConvertChilds<List<NaoAssociadoModel>>(),
                };
            });
        }

        #endregion
    }
}
