using System;
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using CaltevoModels.Models;
using Data;
using Data.Entities;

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

            RelUsuarioAssociado atual = this.First(x => x.UsuarioId == usuarioId && x.DataFim == null);
            if (atual != null)
            {
                atual.DataFim = DateTime.Now;
                this.Update(atual);
            }

            this.Add(new RelUsuarioAssociado { UsuarioId = usuarioId, AssociadoId = modelo.AssociadoId, DataIni = DateTime.Now });
            this.SaveChanges();
        }

        public RetornoUsuariosComPendenciaModel GetListUsuariosComPendencia()
        {
            return new RetornoUsuariosComPendenciaModel();
        }
    }
}
