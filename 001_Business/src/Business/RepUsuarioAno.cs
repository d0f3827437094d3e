/*
 * Repository for UsuarioAno entities that only forwards its context to the generic repository.
 */
using Business.Repositories;
using System.Linq.Expressions;
using System.Transactions;
using Data.Entities;
using Business.Utils;

namespace Business
{
    public class RepUsuarioAno : GenericRepository<UsuarioAno>
    {
        public RepUsuarioAno(Data.SgunEntities context)
            : base(context)
        {
        }
    }
}
