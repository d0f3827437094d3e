/*
 * Sums a user's unused credit of one type across all matching credit records.
 */
using Business.Repositories;
using System.Linq;
using System.Transactions;
using Data.Entities;
using Business.Utils;
using System.Linq.Expressions;
using LinqKit;

namespace Business
{
    public class RepUsuarioCredito : GenericRepository<UsuarioCredito>
    {
        public RepUsuarioCredito(Data.SgunEntities context)
            : base(context)
        {
        }

        public decimal GetValorCreditoByUserIdAndTipoCredito(int userId, TipoCredito tipo)
        {
            // DefaultIfEmpty(0) makes a credit with no usages count as wholly unused; fully spent
            // credits are dropped.
            var res = this.Where(x => x.Usuario.Id == userId && (int)x.Tipo == (int)tipo && x.Valor > x.CreditoUtilizados.Select(y => y.Valor).DefaultIfEmpty(0).Sum()).ToList();

            // Example: 100 with 30 used plus 50 unused gives 120; no matches give 0.
            return res.Sum(z => z.Valor - z.CreditoUtilizados.Select(w => w.Valor).DefaultIfEmpty(0).Sum());
        }
    }
}
