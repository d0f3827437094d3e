/*
 * Queues RegistroImportacaoEstoque rows on the context through Add. Saving is left to the caller,
 * since Insert does not call SaveChanges.
 */
using Business.Repositories;
using Data;
using Data.Entities.Global;

namespace Business
{
    public class RepImportacaoEstoque : GenericRepository<RegistroImportacaoEstoque>
    {
        public RepImportacaoEstoque(SgunEntities context)
            : base(context)
        {
        }

        public void Insert(RegistroImportacaoEstoque pEntity)
        {
            Add(pEntity);
        }
    }
}
