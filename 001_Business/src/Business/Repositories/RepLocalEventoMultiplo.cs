/*
 * Repository for event locations (LocalEventoMultiplo). Its IsInvalid returns true for every
 * entity. GetById loads a location together with its address.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using Business.Utils;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepLocalEventoMultiplo : GenericRepository<LocalEventoMultiplo>
    {
        public RepLocalEventoMultiplo(SgunEntities context)
            : base(context)
        {
        }

        public override bool IsInvalid(LocalEventoMultiplo pEntity)
        {
            return true;
        }

        public LocalEventoMultiplo GetById(int id)
        {
            // Loads the EnderecoEvento navigation property in the same query, and returns null
            // when no location has that id.
            return Include("EnderecoEvento").FirstOrDefault(x => x.Id == id);
        }
    }
}
