/*
 * Repository for UsuarioLiberadoEvento that only passes the SgunEntities context to
 * GenericRepository.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using TNValidate;
using SgunModels.Models;


namespace Business
{
    public class RepUsuarioLiberadoEvento : GenericRepository<UsuarioLiberadoEvento>
    {

        public RepUsuarioLiberadoEvento(SgunEntities context)
            : base(context)
        { }
    }
}
