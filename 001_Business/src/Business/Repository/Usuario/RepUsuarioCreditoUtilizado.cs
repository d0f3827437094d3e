/*
 * Reads and deletes the credit amounts that users have applied to charges, grouped by charge, and
 * lists the credits a user has spent. All queries go through the inherited Where on the shared
 * SgunEntities context.
 */
using System.Linq;
using Business.Repositories;
using Data;
using Data.Entities;
using SgunModels.Models;
using TNValidate;

namespace Business
{
    public class RepUsuarioCreditoUtilizado : GenericRepository<UsuarioCreditoUtilizado>
    {
        public RepUsuarioCreditoUtilizado(SgunEntities context)
            : base(context)
        { }
        public decimal GetValorCreditoUtilizadoByCobrancaId(int cobrancaId)
        {
            // DefaultIfEmpty(0) makes a charge with no credit rows sum to 0 instead of having
            // nothing to sum.
            return Where(x => x.CobrancaId == cobrancaId).Select(y => y.Valor).DefaultIfEmpty(0).Sum();
        }
        public void DeleteCreditoUtilizadoByCobrancaId(int cobrancaId)
        {
            // The rows are loaded into a list before deleting, so removal does not happen while
            // the query is being enumerated.
            var creditos = Where(x => x.CobrancaId == cobrancaId).ToList();
            if (creditos.Count() > 0)
            {
                foreach (var item in creditos)
                {
                    Delete(item);
                }
                // One SaveChanges commits every deletion together, and it runs only when at least
                // one row was found.
                SaveChanges();
            }
        }

        public IQueryable<UsuarioCreditoUtilizadoModel> GetCreditosUtilizadosByUserId(int userId)
        {
            // The query is returned unexecuted, so callers can filter or page it further before it
            // runs.
            return Where(x => x.UsuarioCredito.UsuarioId == userId)
                .Select(x => new UsuarioCreditoUtilizadoModel
                {
                    Id = x.Id,
                    Valor = x.Valor,
                    Destino = x.Cobranca.DescricaoCobranca,
                    TipoCredito = ((int)x.UsuarioCredito.Tipo == 0) ? "Anuidade" : "Inscrição",
                    Observacao = x.Observacao
                });
        }
    }
}
