/*
 * Repository for Brinde entities on the generic base, overriding IsInvalid to return true for any
 * entity.
 */
using Data;
using Data.Entities;

namespace Business
{
    public class RepBrinde : Repositories.GenericRepository<Data.Entities.Brinde>
    {

        public RepBrinde(SgunEntities context) : base(context)
        {
        }

        public override bool IsInvalid(Brinde pEntity)
        {
            return true;
        }
    }
}
