/*
 * Lists users for a data table by building two filtered user queries, joining them, optionally
 * narrowing the result by a text search on Login and Nome, and passing the query with 25 to
 * UDataTable. The work runs inside the UDataTable callback, which supplies the repository source
 * m.
 */
using Business;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using Microsoft.VisualBasic;
using SgunModels.Models;
using System;
using System.Linq;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.SqlServer;
using System.Runtime.CompilerServices;
using Data.Entities.Anuidade;

namespace WebServiceBusiness
{
	public partial class SgunServiceBusiness
	{
        #region Listagem de Usuarios
        public ListModel<UsuarioModel> ListAllUsuario(ListModelWithFilter<UsuarioFiltroModel> model)
        {
            return UDataTable(m =>
            {
                // Users who have an open link (DataFim null) to NaoAssociado 2 or 3.
                var query1 = m.GetRepUsuario().Include("RelUsuarioNaoAssociado.NaoAssociado", "RelUsuarioAssociado.Associado", "EventosLiberados", "UsuarioAnos").Where(x =>

                    (x.RelUsuarioNaoAssociado.Any(y => y.DataFim == null && (y.NaoAssociadoId == 2 || y.NaoAssociadoId == 3)))

                    );

                // Users with an open Associado link numbered 17 to 20, where AnuidadePaga is not
                // true (null counts) or the first open link's ValidacaoGarnezo is not
                // NaoConferido.
                var query = m.GetRepUsuario().Include("RelUsuarioNaoAssociado.NaoAssociado", "RelUsuarioAssociado.Associado", "EventosLiberados", "UsuarioAnos").Where(x =>


                       ((x.AnuidadePaga != true ||
                         x.RelUsuarioAssociado.FirstOrDefault(y => y.DataFim == null).ValidacaoGarnezo != Data.Entities.Global.ValidacaoGarnezo.NaoConferido) && x.RelUsuarioAssociado.Any(y => y.DataFim == null && (y.AssociadoId >= 17 && y.AssociadoId <= 20))
                       ));

                // Concat keeps duplicates, so a user meeting both filters can appear twice.
                query = query1.Concat(query);

                if (!string.IsNullOrWhiteSpace(model.Filtro.Busca))
                {
                     model.Search = "";
                    model.Filtro.Busca = model.Filtro.Busca.ToLower();
                        var pesquisa = model.Filtro.Busca.PrepareSearch(true);
                        // The whole search phrase must match Login or Nome.
                        var q = query.Where(x => SqlFunctions.PatIndex(pesquisa, x.Login) > 0 || SqlFunctions.PatIndex(pesquisa, x.Nome) > 0);

                    var parts = model.Filtro.Busca.Split(' ');
                    if (parts.Length > 1)
                    {
                        parts = parts.Select(x => x.PrepareSearch(true)).ToArray();
                        // For a phrase like "ana silva", this appends users not already matched
                        // where every word matches Nome or Login, listed after the whole-phrase
                        // matches.
                        q = q.Concat(query.Except(q).Where(x => parts.All(p => SqlFunctions.PatIndex(p, x.Nome) > 0 || SqlFunctions.PatIndex(p, x.Login) > 0)));
                    }

                      return new UDataTable<Usuario, UsuarioModel>(q, 25).GetResultModel(model, m, true);

                }
                else
                {
                    return new UDataTable<Usuario, UsuarioModel>(query, 25).GetResultModel(model, m, true);
                }
            });
        }
        #endregion
    }
}
