/*
 * Builds read-only queries over charges and CNAB records through a shared UnitOfWork whose context
 * has lazy loading turned off. Both query methods return deferred IQueryable results that run only
 * when enumerated.
 */
using Data;
using Data.Entities.Financeiro;
using System;
using System.Data.Entity;
using System.Linq;

namespace Business
{
    public class DataCenter
    {
        private readonly UnitOfWork _unit;

        private DataCenter(UnitOfWork unit)
        {
            _unit = unit;
        }

        public static DataCenter getInstance(UnitOfWork unit)
        {
            // A null unit gets a fresh UnitOfWork. Lazy loading is disabled either way, so
            // navigation properties load only when a query includes them, as UsuarioCobranca is
            // included below.
            unit = unit ?? new UnitOfWork();
            unit.GetContext().Configuration.LazyLoadingEnabled = false;
            return new DataCenter(unit);
        }

        public IQueryable<Cobranca> RetornarListaCobrancasPorDataPagamentoSemAlocacao(DateTime data)
        {
            // The half-open range from midnight to the next midnight covers the whole day,
            // whatever time part data carries.
            var inicio = data.Date;
            var fim = inicio.AddDays(1);
            return _unit.GetRepCobranca().Where(x => !x.IsDeleted && x.StatusCobranca == StatusCobranca.Paga && x.Pagamento.Recebivel != null
                                                     && x.Pagamento.Recebivel.DataPagamento >= inicio && x.Pagamento.Recebivel.DataPagamento < fim)
                                         .Include(x => x.UsuarioCobranca)
                                         .AsNoTracking()
                                         .OrderBy(x => x.Id);
        }

        public IQueryable<Cnab> RetornarCnabs(int page, string filtroPeriodo)
        {
            const int pageSize = 25;
            var cnabs = _unit.GetRepCnab().GetAll();
            if (int.TryParse(filtroPeriodo, out int dias) && dias > 0)
            {
                var inicio = DateTime.Today.AddDays(-dias);
                cnabs = cnabs.Where(x => x.DataCadastro >= inicio);
            }

            // A page below 1 is treated as 1, and page 3 skips 50 rows and takes 25. A filter such
            // as "30" keeps records from 30 days before today, and any text that is not a positive
            // number applies no date filter.
            return cnabs.OrderByDescending(x => x.DataCadastro).Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize);
        }
    }
}
