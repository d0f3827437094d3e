/*
 * Repository for residency institutions (InstituicaoResidencia). Its IsInvalid throws
 * NotSupportedException, so any path that validates through it fails.
 */
using System;
using Data;
using Data.Entities;
using Business.Repositories;
using TNValidate;
using Business.Utils;

namespace Business
{
    public class RepInstituicaoResidencia : GenericRepository<InstituicaoResidencia>
    {

        public RepInstituicaoResidencia(SgunEntities context)
            : base(context)
        {
            
        }

        public override bool IsInvalid(InstituicaoResidencia pEntity)
        {
            throw new NotSupportedException();
        }
    }
}
