/*
 * Repository for Acompanhante entities; the constructor only passes the shared SgunEntities
 * context to the generic base repository.
 */
using Data;
using Data.Entities.Evento;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq.Expressions;

namespace Business
{
    public class RepAcompanhante : Repositories.GenericRepository<Data.Entities.Evento.Acompanhante>
    {

        public RepAcompanhante(SgunEntities context) : base(context)
        {
        }
    }
}
