/*
 * Lists non-associated users who have pending items for review, together with their city and the
 * documents of their current non-associated relation. Users come from the repository in a unit of
 * work and are shaped into list models in two projection steps. The sequence is then passed with
 * the request model to UDataTable, which builds the response.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Data.Entities;
using Business;
using System.Configuration;
using System.Net.Mail;
using SgunModels.Models;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Data;
using Dapper;
using Business.Utils;
using System.Linq.Expressions;
using Data;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Each row uses the user's first relation with no DataFim, so a closed relation is never
        /// shown.
        /// </summary>
        public ListModel<ListaResidentePendenteModel> ListarResidentePendente(ListModel model)
        {
            return Execute(unit =>
            {
                var repUsuario = unit.GetRepUsuario();
                // If the setting is missing this is null, and C# string concatenation then leaves
                // each prefixed path as the stored path alone.
                string localHostPath = ConfigurationManager.AppSettings["UrlPath"];

                // Cidade is an empty string when the user has no address; otherwise it is the city
                // of the first address whose Tipo is "Residencial". The top-level
                // PathDocumentoComprobatorio keeps the stored value, while the nested paths get
                // the UrlPath prefix.
                var retorno = repUsuario.GetNaoAssociadosComPendencia().Select(u => new
                {
                    u.Id,
                    u.Nome,
                    u.Login,
                    u.RelUsuarioNaoAssociado,
                    Cidade = u.Enderecos.Any() ? u.Enderecos.FirstOrDefault(x => x.Tipo == "Residencial").Cidade : String.Empty
                }).Select(p => new ListaResidentePendenteModel()
                {
                    Id = p.Id,
                    Nome = p.Nome,
                    Login = p.Login,
                    Cidade = p.Cidade,
                    PathDocumentoComprobatorio = p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,

                    RelUsuarioNaoAssociado = new RelNaoAssociadoModel
                    {
                        Id = p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).Id,
                        PathDocumentoComprobatorio = localHostPath + p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio,
                        PathDocumentoComprobatorio2 = localHostPath + p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio2,
                        PathDocumentoComprobatorio3 = localHostPath + p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).PathDocumentoComprobatorio3,
                        ValidacaoGarnezo = (int)p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).ValidacaoGarnezo,

                        NaoAssociado = new NaoAssociadoModel
                        {
                            Id = p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).NaoAssociado.Id,
                            Tipo = p.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null).NaoAssociado.Tipo,
                        }
                    }
                });
                // The unit of work is passed on so that UDataTable can build the result inside the
                // same Execute call.
                return new UDataTable<ListaResidentePendenteModel, ListaResidentePendenteModel>(retorno, 25).GetResultModel(model, unit, true);
            });
        }
    }
}
