/*
 * Keeps the history of which Associado each user is linked to, as rows with a start date and an
 * end date that stays null while the link is current. CreateRelAssociado closes the open link
 * before opening a new one, and the pending-users report reads only open links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using CaltevoModels.Models;
using Data;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using SgunModels.Models;

namespace Business
{
    public class RepRelAssociado : GenericRepository<RelUsuarioAssociado>
    {
        public RepRelAssociado(SgunEntities context)
            : base(context)
        {

        }

        public RelUsuarioAssociado GetById(int id)
        {
            return this.First(x => x.Id == id);
        }

        public List<RelUsuarioAssociado> GetListByUsuario(int id)
        {
            // An id of 0 means no user filter: every link is returned, each with its Associado
            // loaded.
            if (id != 0)
            {
                return this.Include("Associado").Where(p => p.Usuario.Id == id).ToList();
            }

            return this.Include("Associado").ToList();
        }

        public void CreateRelAssociado(int usuarioId, RelUsuarioAssociado modelo)
        {
            if (modelo == null)
                return;

            // Only the row First returns is closed; any other row of this user with DataFim null
            // is left as it is.
            RelUsuarioAssociado atual = this.First(x => x.UsuarioId == usuarioId && x.DataFim == null);
            if (atual != null)
            {
                atual.DataFim = DateTime.Now;
                this.Update(atual);
            }

            // Only AssociadoId is taken from modelo; the user comes from the argument and the
            // start time from the clock. The single SaveChanges writes the closed row and the new
            // row together.
            this.Add(new RelUsuarioAssociado { UsuarioId = usuarioId, AssociadoId = modelo.AssociadoId, DataIni = DateTime.Now });
            this.SaveChanges();
        }

        public RetornoUsuariosComPendenciaModel GetListUsuariosComPendencia()
        {
            int ano = DateTime.Now.Year;
            // A user is listed when the open link needs a document that is not Aprovado, or when
            // no paid annuity exists for the current calendar year. For example, a user whose
            // document is approved but who has not paid this year is still listed. The projection
            // runs in the query.
            var usuarios = this.Where(x => x.DataFim == null
                    && ((x.Associado.RequerDocumento && x.ValidacaoGarnezo != ValidacaoGarnezo.Aprovado)
                        || !x.Usuario.Anuidades.Any(a => a.Anuidade.AnoAnuidade == ano && a.Cobranca.StatusCobranca == StatusCobranca.Paga)))
                .Select(x => new ListaResidentePendenteModel
                {
                    Id = x.UsuarioId,
                    Nome = x.Usuario.Nome,
                    Login = x.Usuario.Login,
                    PathDocumentoComprobatorio = x.PathDocumentoComprobatorio,
                    RelUsuarioAssociado = new RelUsuarioAssociadoModel { Id = x.Id, UsuarioId = x.UsuarioId, AssociadoId = x.AssociadoId, DataIni = x.DataIni, ValidacaoGarnezo = (int?)x.ValidacaoGarnezo }
                }).ToList();

            return new RetornoUsuariosComPendenciaModel { Usuarios = usuarios };
        }
    }
}
