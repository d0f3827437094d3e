/*
 * Builds a query over annuity import records for search screens, following the same flow as the
 * Cnab filter. It optionally narrows by error state, then optionally matches free text against Id,
 * file, registration date and status in SQL.
 */
using Business.Utils;
using Data;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using SgunModels.Models;
using System;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;

namespace Business
{
    public class RepImportaAnuidade : Repositories.GenericRepository<Data.Entities.Anuidade.ImportaAnuidade>
    {
        public RepImportaAnuidade(SgunEntities context) : base(context)
        {
        }

        public IQueryable<ImportaAnuidade> GetImportaAnuidadeByFilter(BuscaImportaAnuidade filtro)
        {
            EnumGlobalModel.TipoBuscaImportaAnuidade tipoBusca;
            
            // The search type is read from the filter's TipoBuscaCnab property; an unparsable name
            // leaves the enum's default value.
            Enum.TryParse<EnumGlobalModel.TipoBuscaImportaAnuidade>(filtro.TipoBuscaCnab, out tipoBusca);

            int cod = 0;
            // cod stays 0 for non-numeric text, so "abc" matches only through the patterns, apart
            // from a row with Id 0.
            int.TryParse(filtro.Busca, out cod);

            IQueryable<ImportaAnuidade> lista = GetAll();

            if (!string.IsNullOrWhiteSpace(filtro.TipoBuscaCnab))
            {
                switch (tipoBusca)
                {
                    case EnumGlobalModel.TipoBuscaImportaAnuidade.comErros:
                        lista = Where(x => x.DetalhesErros.Length > 3);
                        break;
                    case EnumGlobalModel.TipoBuscaImportaAnuidade.semErros:
                        // Detail text longer than 3 counts as errors and shorter as none; exactly
                        // 3 characters falls in neither list.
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
                // PatIndex returns the 1-based position of the pattern, or 0 when it is absent, so
                // > 0 means the column text matches.
                lista = lista.Where(x => cod == x.Id
                                      || (SqlFunctions.PatIndex(pesquisa, x.Arquivo.ToString()) > 0)
                                      || (SqlFunctions.PatIndex(pesquisa, x.DataCadastro.ToString()) > 0)
                                      || (SqlFunctions.PatIndex(pesquisa, x.Status.ToString()) > 0));
            }
            return lista;
        }
    }
}
