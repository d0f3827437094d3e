/*
 * Repository for certificate templates (ModeloCertificado). Its IsInvalid throws
 * NotSupportedException, so validating through it fails.
 */
using System;
using Data;
using Data.Entities.Evento;
using TNValidate;
using Business.Utils;
using Business.Repositories;

namespace Business
{
    public class RepModeloCertificado : GenericRepository<ModeloCertificado>
    {

        public RepModeloCertificado(SgunEntities context)
            : base(context)
        {

        }

        public override bool IsInvalid(ModeloCertificado pEntity)
        {
            throw new NotSupportedException();
        }
    }
}
