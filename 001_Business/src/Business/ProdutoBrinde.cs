/*
 * Repository for ProdutoBrinde entities over a SgunEntities context; its validity check always
 * returns true without inspecting the entity.
 */
using Business.Repositories;
using TNValidate;
using System.Linq.Expressions;
using Data.Entities;
using System.Transactions;
using Business.Utils;

namespace Business
{
    public class RepProdutoBrinde : GenericRepository<ProdutoBrinde>
    {
        public RepProdutoBrinde(Data.SgunEntities context)
            : base(context)
        {
        }

        public override bool IsInvalid(ProdutoBrinde pEntity)
        {
            return true;
        }
    }
}
