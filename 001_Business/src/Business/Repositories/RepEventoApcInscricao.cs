/*
 * Repository for APC activity registrations (ApcAtividadesInscricao). Its IsInvalid returns true
 * for every entity, so any base logic that checks it treats every entity as invalid.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using Business.Utils;
using TNValidate;

namespace Business
{
    public class RepEventoApcInscricao : GenericRepository<ApcAtividadesInscricao>
    {
        public RepEventoApcInscricao(SgunEntities context)
            : base(context)
        {
        }

        public override bool IsInvalid(ApcAtividadesInscricao pEntity)
        {
            return true;
        }
    }
}
