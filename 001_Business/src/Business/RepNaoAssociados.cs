/*
 * Queries NaoAssociado records, hiding rows flagged IsHidden by default. GetAll and Where add that
 * filter over the base queries, while GetAll(bool) and WhereAll call the base directly so hidden
 * rows are included.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business
{
    public class RepNaoAssociados : GenericRepository<NaoAssociado>
    {
        #region Constructor

        public RepNaoAssociados(SgunEntities context) : base(context)
        {
        }

        #endregion

        public override bool IsInvalid(NaoAssociado pEntity)
        {
            // Every entity passes validation.
            return false;
        }

        #region Queryable

        public override IQueryable<NaoAssociado> GetAll()
        {
            return base.Where(x => !x.IsHidden);
        }

        public override IQueryable<NaoAssociado> Where(System.Linq.Expressions.Expression<Func<NaoAssociado, bool>> where)
        {
            return base.Where(x => !x.IsHidden).Where(where);
        }

        public IQueryable<NaoAssociado> GetAll(bool hiddenToo)
        {
            // hiddenToo is never read, so hidden rows are returned whatever its value.
            return base.GetAll();
        }

        public IQueryable<NaoAssociado> WhereAll(System.Linq.Expressions.Expression<Func<NaoAssociado, bool>> where)
        {
            return base.Where(where);
        }

        public List<RelUsuarioNaoAssociado> GetListByUsuario(int id)
        {
            // Only links of visible records whose UsuarioId equals id are gathered.
            return GetAll().SelectMany(x => x.RelUsuarioNaoAssociado.Where(y => y.UsuarioId == id)).ToList();
        }

        #endregion

        public string GetAssociadoNameById(int id)
        {
            // Returns the Tipo value.
            return First(x => x.Id == id).Tipo;
        }
    }
}
