/*
 * Builds the executive board list: each user holding a current position (no end date) becomes a
 * model with name, position title, ordering value and a prefixed photo path, sorted by that
 * ordering value.
 */
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Collections.Generic;
using SgunModels.Models;
using Business;
using Business.Repositories;
using Business.Utils;
using Data.Entities;
using System.Web;
using Uol.PagSeguro.Resources;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain.Direct;
using Newtonsoft.Json;
using Data.Entities.Financeiro;
using Data.Entities.Evento;
using System.Transactions;
using System.Configuration;
using Data.Entities.Anuidade;
using Dapper;
using SgunModels.Reports;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public List<UsuarioCargoModel> GetDiretoriaExecutiva()
        {
            // ToList runs the query inside this block, before the unit of work is disposed.
            using (UnitOfWork unit = new UnitOfWork())
            {
                var host = ConfigurationManager.AppSettings["UrlPath"];
                // Users without an open position are left out; a user with several gets Cargo and
                // Ordem from the same first one.
                var usuarios = unit.GetRepUsuario().Where(x => x.Cargos.Any(y => y.DataFim == null)).Select(x => new UsuarioCargoModel()
                {
                    Nome = x.Nome,
                    Cargo = x.Cargos.FirstOrDefault(y => y.DataFim == null).Cargo.Descricao,
                    Ordem = x.Cargos.FirstOrDefault(y => y.DataFim == null).Cargo.Ordem,
                    PathFoto = host + x.PathFoto
                }).OrderBy(x => x.Ordem).ToList();

                return usuarios.ConvertChilds<List<UsuarioCargoModel>>();
            }

        }
    }
}
