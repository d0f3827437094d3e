/*
 * Repository for Aco rows with two lookups: a list filtered by Id, and all rows ordered by Id,
 * left as an unexecuted query for the caller to page or filter.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities.Global;

namespace Business
{
    public class RepAco : GenericRepository<Aco>
    {
        public RepAco(SgunEntities context)
            : base(context)
        {
        }

        public List<Aco> GetTestesById(int id)
        {
            return Where(x => x.Id == id).ToList();
        }

        public IQueryable<Aco> GetTestesAcoPartialData()
        {
            return GetAll().OrderBy(x => x.Id);
        }
    }
}
