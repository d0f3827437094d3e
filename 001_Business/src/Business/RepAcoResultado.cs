/*
 * Loads the AcoResultado rows whose AcoId appears in the given array, ordered by Id. An empty
 * array matches no rows and gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities.Global;

namespace Business
{
    public class RepAcoResultado : GenericRepository<AcoResultado>
    {
        public RepAcoResultado(SgunEntities context)
            : base(context)
        {
        }

        public List<AcoResultado> GetQuesitosByAcoId(int[] acoIds)
        {
            return Where(x => acoIds.Contains(x.AcoId)).OrderBy(x => x.Id).ToList();
        }
    }
}
