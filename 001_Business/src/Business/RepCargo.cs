/*
 * Repository for Cargo entities, relying entirely on the generic base repository.
 */
using Data;
using Data.Entities;

namespace Business
{
    public class RepCargo : Repositories.GenericRepository<Data.Entities.Cargo>
    {
        public RepCargo(SgunEntities context) : base(context)
        {
        }
    }
}
