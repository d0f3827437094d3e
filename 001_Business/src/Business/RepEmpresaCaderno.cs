/*
 * Repository for EmpresaCaderno entities; its constructor hands the SgunEntities context to the
 * generic base and adds no behaviour.
 */
using Data;
using Data.Entities.Caderno;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq.Expressions;

namespace Business
{
    public class RepEmpresaCaderno : Repositories.GenericRepository<Data.Entities.Caderno.EmpresaCaderno>
    {
        public RepEmpresaCaderno(SgunEntities context) : base(context)
        {
        }

    }
}
