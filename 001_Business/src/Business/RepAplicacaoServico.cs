/*
 * Repository for AplicacaoServico entities, adding nothing beyond the generic base repository.
 */
using Data;
using Data.Entities;

namespace Business
{
    public class RepAplicacaoServico : Repositories.GenericRepository<Data.Entities.AplicacaoServico>
    {
        public RepAplicacaoServico(SgunEntities context) : base(context)
        {
        }
    }
}
