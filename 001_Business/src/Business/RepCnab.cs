/*
 * Builds a query over Cnab records for search screens; the query is not run here. GetCnabByFilter
 * first narrows by error state when a search type is given. When free text is also given, it keeps
 * rows whose Id equals the parsed number or whose file, registration date or status text match the
 * prepared pattern in SQL.
 */
using Business.Utils;
using Data;
using Data.Entities.Caderno;
using Data.Entities.Financeiro;
using SgunModels.Models;
using System;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;

namespace Business
{
    public class RepCnab : Repositories.GenericRepository<Data.Entities.Financeiro.Cnab>
    {
        public RepCnab(SgunEntities context) : base(context)
        {
        }

        public IQueryable<Cnab> GetCnabByFilter(BuscaCnab filtro)
        {
            EnumGlobalModel.TipoBuscaCnab tipoBusca;
            // A name that does not parse leaves tipoBusca at the enum's default value, which the
            // switch then handles.
            Enum.TryParse<EnumGlobalModel.TipoBuscaCnab>(filtro.TipoBuscaCnab, out tipoBusca);

            int cod = 0;
            // Non-numeric text leaves cod at 0; "15" gives 15 and matches the row with Id 15.
            int.TryParse(filtro.Busca, out cod);


            IQueryable<Cnab> lista = GetAll();

            if (!string.IsNullOrWhiteSpace(filtro.TipoBuscaCnab))
            {
                switch (tipoBusca)
                {
                    case EnumGlobalModel.TipoBuscaCnab.comErros:
                        lista = Where(x => x.DetalhesErros.Length > 3);
                        break;
                    case EnumGlobalModel.TipoBuscaCnab.semErros:
                        // Detail text longer than 3 counts as errors and shorter as none, so
                        // exactly 3 characters falls in neither list.
                        lista = Where(x => x.DetalhesErros.Length < 3);
                        break;
                    default:
                        lista = this.GetAll();
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(filtro.Busca))
            {
                var pesquisa = filtro.Busca.PrepareSearch(true);
                lista = lista.Where(x => cod == x.Id
                                      || (SqlFunctions.PatIndex(pesquisa, x.Arquivo.ToString()) > 0)
                                      || (SqlFunctions.PatIndex(pesquisa, x.DataCadastro.ToString()) > 0)
                                      || (SqlFunctions.PatIndex(pesquisa, x.Status.ToString()) > 0));
            }
            return lista;
        }
    }
}
