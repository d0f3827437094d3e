/*
 * Repository for CobrancaErroSchedule over the given SgunEntities context. GetByCobrancaId returns
 * an unexecuted query on the related Cobranca's Id.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities.Financeiro;

namespace Business
{
    public class RepCobrancaErroSchedule : GenericRepository<CobrancaErroSchedule>
    {
        public RepCobrancaErroSchedule(SgunEntities context)
            : base(context)
        {
        }

        public IQueryable<CobrancaErroSchedule> GetByCobrancaId(int cobrancaId)
        {
            return Where(x => x.Cobranca.Id == cobrancaId);
        }
    }
}
