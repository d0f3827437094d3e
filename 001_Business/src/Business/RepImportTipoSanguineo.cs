/*
 * Queues ImportTipoSanguineo rows on the context. Insert never calls SaveChanges and returns true
 * in every case.
 */
using Business.Repositories;
using Data;
using Data.Entities.Global;

namespace Business
{
    public class RepImportTipoSanguineo : GenericRepository<ImportTipoSanguineo>
    {
        public RepImportTipoSanguineo(SgunEntities context)
            : base(context)
        {
        }

        public bool Insert(ImportTipoSanguineo pEntity)
        {
            Add(pEntity);
            return true;
        }
    }
}
