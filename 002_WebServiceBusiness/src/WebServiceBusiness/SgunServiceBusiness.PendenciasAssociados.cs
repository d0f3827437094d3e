/*
 * Builds the list of users returned by the user repository's pending-users query and pairs each
 * user with their association link that has no end date. The query runs inside Execute, which
 * supplies the unit whose repository is read. The result is wrapped in a UDataTable and shaped by
 * GetResultModel. The UrlPath app setting is put in front of the three document paths in the
 * nested link model, while the top-level document path stays as stored.
 */
using Business;
using Business.Utils;
using Data.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SgunModels.Models;
using System;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Linq.Expressions;
using BoletoNet;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// The incoming model is only handed to GetResultModel together with the unit; the query
        /// itself never reads it.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> ListaResidentePendenteAssociado(ListModel model)
        {
            // Whatever the lambda returns, the UDataTable after GetResultModel, is what this
            // method returns.
            return Execute(unit =>
            {
                // The setting is read on every call; if it is missing the value is null, and C#
                // string concatenation treats null as empty, so the paths stay as stored.
                string localHostPath = ConfigurationManager.AppSettings["UrlPath"];
                // The first projection keeps only the fields needed later and picks the city of
                // the address whose Tipo is Residencial; the second projection builds the model.
                // The argument 25 and the true flag are passed on unchanged.
                return new UDataTable<ListaResidentePendenteModel, ListaResidentePendenteModel>(from u in unit.GetRepUsuario().GetUsuariosComPendencia()
                                                        select new
                                                        {
                                                            // Cidade falls back to an empty string only when the
                                                            // user has no addresses at all.
                                                            Id = u.Id,
                                                            Nome = u.Nome,
                                                            Login = u.Login,
                                                            RelUsuarioAssociado = u.RelUsuarioAssociado,
                                                            Cidade = u.Enderecos.Any() ? u.Enderecos.FirstOrDefault
                                                            (x => x.Tipo == "Residencial").Cidade : String.Empty,
                                                        }
                                                        into p
                                                        select new ListaResidentePendenteModel()
                                                        {
                                                            // Every field taken from the link repeats the lookup
                                                            // for the first link whose DataFim is null, so all
                                                            // of them describe the same open link. For example,
                                                            // if UrlPath is a base URL and the stored path is
                                                            // doc.pdf, the nested PathDocumentoComprobatorio
                                                            // becomes the base URL followed by doc.pdf. The
                                                            // outer PathDocumentoComprobatorio stays doc.pdf.
                                                            Id = p.Id,
                                                            Nome = p.Nome,
                                                            Login = p.Login,
                                                            Cidade = p.Cidade,
                                                            PathDocumentoComprobatorio = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,

                                                            RelUsuarioAssociado = new RelUsuarioAssociadoModel
                                                            {
                                                                Id = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Id,
                                                                PathDocumentoComprobatorio = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,
                                                                PathDocumentoComprobatorio2 = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio2,
                                                                PathDocumentoComprobatorio3 = localHostPath + p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio3,
                                                                ValidacaoGarnezo = (int?)p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).ValidacaoGarnezo,
                                                                Associado = new AssociadoModel()
                                                                {
                                                                    Id = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Associado.Id,
                                                                    Tipo = p.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null).Associado.Tipo
                                                                }
                                                            },
                                                        }, 25).GetResultModel(model, unit, true);
            });
        }
    }
}
