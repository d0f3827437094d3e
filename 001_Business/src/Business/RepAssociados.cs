using System;
using System.Linq;
using Business.Utils;
using Data;
using Data.Entities;
using System.Transactions;
using Business.Repositories;
using System.Linq.Expressions;
using System.Data;
using TNValidate;

namespace Business
{
    /// <summary>
    /// Associados with IsHidden set count as deleted, so the default queries leave them out;
    /// GetAll(bool) and WhereAll are the only ways here to reach them.
    /// </summary>
    public class RepAssociados : GenericRepository<Associado>
    {
        public RepAssociados(SgunEntities context)
            : base(context)
        {            
        }

        public override IQueryable<Associado> GetAll()
        {
            // retorna todos os associados não excluidos
            return base.Where(x => x.IsHidden == false);
        }

        /// <summary>
        /// The hidden filter is applied before the caller's predicate, so no predicate passed here
        /// can bring back a hidden associado.
        /// </summary>
        public override IQueryable<Associado> Where(Expression<Func<Associado, bool>> where) 
        {
            // retorna todos os associados não excluidos
            var associados = base.Where(x => x.IsHidden == false);

            // retorna a lista filtrada desses associados
            return associados.Where(where);
        }

        public IQueryable<Associado> GetAll(bool hiddenToo)
        {
            //pega todos os associados independente do estado do objeto.
            //Obs: cuidado com esta msg, pois ela pega TODOS os associados, inclusive os "excluidos", ou seja, o uso dela exige uma configuração melhor
            return base.GetAll();
        }

        public IQueryable<Associado> WhereAll(Expression<Func<Associado, bool>> where)
        {
            //pega o associado de acordo com o filtro passado, independente do estado do objeto.
            //Obs: cuidado com esta msg, pois ela pega TODOS os associados, inclusive os "excluidos", ou seja, o uso dela exige uma configuração melhor            
            return base.Where(where);
        }


        public string GetAssociadoNameById(int id)
        {
            return First(x => x.Id == id).Tipo;
        }

        public Associado GetAssociadoById(int id)
        {
            return First(x => x.Id == id);
        }
    }
}
