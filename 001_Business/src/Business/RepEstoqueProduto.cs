/*
 * Finds a stock entry by the pair of product code and distributor code. No match gives null. With
 * several matches the query has no ordering, so which row comes back is not fixed.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities.Global;

namespace Business
{
    public class RepEstoqueProduto : GenericRepository<EstoqueProduto>
    {
        public RepEstoqueProduto(SgunEntities context)
            : base(context)
        {
        }

        public EstoqueProduto GetbyCodigoProdutoAndCodigoDistribuidor(string codigoProduto, string codigoDistribuidor)
        {
            return Where(x => x.CodigoProduto == codigoProduto && x.CodigoDistribuidor == codigoDistribuidor).FirstOrDefault();
        }
    }
}
