/*
 * Repository for CargoUsuario entities, relying entirely on the generic base repository.
 */
using Data;
using Data.Entities;

namespace Business
{
    public class RepCargoUsuario : Repositories.GenericRepository<Data.Entities.CargoUsuario>
    {
        public RepCargoUsuario(SgunEntities context) : base(context)
        {
        }
    }
}
