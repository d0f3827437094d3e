/*
 * Builds management reports of registrations and invoices per association category, querying the
 * shared SgunEntities context directly instead of going through Execute. Each method projects the
 * rows it needs and groups them by association type and category. Each group is labelled by
 * looking its category id up in the full Associados or NaoAssociados list loaded into memory. The
 * methods produce, in turn, counts of sponsored and non-sponsored registrations, counts of paid
 * and unpaid invoices, and net-value sums per payment option; the meaning of the Valor fields
 * therefore differs per method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using SgunModels;
using SgunModels.Reports;
using Newtonsoft.Json;
using Data;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Created with each SgunServiceBusiness instance and kept for its lifetime, so every
        /// report call on the same instance shares this context and whatever it has already
        /// tracked.
        /// </summary>
        private SgunEntities _context = new SgunEntities();

        /// <summary>
        /// The field initializer has already created the context by the time this empty constructor
        /// runs.
        /// </summary>
        public SgunServiceBusiness()
        {
        }

        #region RELATÓRIOS - GERENCIAL

        /// <summary>
        /// Counts registrations per associate category, filtered by the Cancelada flag: Valor1 is
        /// the number sponsored and Valor2 the number not sponsored. Group-invoice registrations
        /// are merged with direct ones. Non-associate invoices are then appended as extra rows,
        /// with their count in Valor1 and 0 in Valor2.
        /// </summary>
        public EstatisticaCategoriaModel[] EstatisticasPorCategoria(EstatisticasFilterModel model)
        {
            List<EstatisticaCategoriaModel> lstRetorno = new List<EstatisticaCategoriaModel>();
            EstatisticaCategoriaModel objRetorno;

            // Registrations reached through group invoices. They are projected into the exact
            // shape used below so the two anonymous types match and Union can combine them.
            var lstAssociadosGrupoFatura = (from af in _context.AssociadoGrupoFaturas
                                            where af.AssociadoInscricao.Cancelada == model.Cancelada
                                            select new
                                            {
                                                Id = af.AssociadoInscricao.Id,
                                                TipoAssociacao = TipoAssociacaoE.Associado,
                                                CategoriaAssociado = af.AssociadoInscricao.Associado.CategoriaAssociadoId,
                                                Nome = af.AssociadoInscricao.Associado.Nome,
                                                Patrocinado = af.AssociadoInscricao.Patrocinado
                                            }).ToList();
            // Lista lstAssociadosGrupoFatura: Busca o Nome do Titular (GrupoFatura) ou da segunda + pessoa + pessoa do grupo.

            var queryAssociados = (from af in _context.AssociadoInscricoes
             where af.Cancelada == model.Cancelada
             select new
             {
                 // AsEnumerable moves the rest of the work into memory. There, Union drops rows
                 // that are equal in every property, so a registration present both directly and
                 // through a group invoice is counted once.
                 Id = af.Id,
                 TipoAssociacao = TipoAssociacaoE.Associado,
                 CategoriaAssociado = af.Associado.CategoriaAssociadoId,
                 Nome = af.Associado.Nome,
                 Patrocinado = af.Patrocinado
             }).AsEnumerable().Union(lstAssociadosGrupoFatura).Where(x=>x.TipoAssociacao == TipoAssociacaoE.Associado).ToList(); // Lista de Associado Inscrito na Feira. Concatena os dois.
            // Lista queryAssociados contem:
            // TIPO Associado
            // CATEGORIA Associado
            // NOME do Associado no Grupofatura 
            // FLAG Patrocinado
            
            List<Associado> associados = _context.Associados.ToList();
            // Both lookup tables are loaded whole and searched in memory for each group's label.
            List<NaoAssociado> nassociados = _context.NaoAssociados.ToList();

            // Groups are sorted by category id, descending. A group for category 3 with two
            // sponsored and five other registrations gets associate 3's Tipo plus " - Sócio" as
            // its label, Valor1 2 and Valor2 5.
            var queryAssociadosGroup = from a in queryAssociados
                                       group a by new { a.TipoAssociacao, a.CategoriaAssociado } into grp
                                       orderby grp.Key.CategoriaAssociado descending
                                       select new EstatisticaCategoriaModel
                                       {
                                           Label = grp.Key.TipoAssociacao == TipoAssociacaoE.Associado
                                               ? associados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado).Tipo + " - Sócio"
                                               : nassociados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado).Tipo + " - Não Sócio",
                                           Valor1 = (decimal)grp.Count(a => a.Patrocinado),
                                           Valor2 = (decimal)grp.Count(a => a.Patrocinado == false)
                                       };
            lstRetorno.AddRange(queryAssociadosGroup);

            // Selects non-associate invoices by the category of their first item and the
            // registration's Cancelada flag, keeping only the person's non-associate category.
            var queryNaoAssociados = from f in _context.Faturas
                                     where f.ListaFaturaItem.FirstOrDefault().CategoriaId == (int)CategoriaInscricaoE.NaoAssociado 
                             where f.AssociadoInscricao.Cancelada == model.Cancelada 
                             select new
                             {
                                 Tipo = f.Pessoa.CategoriaNaoAssociadoId,
                             };

            // The category key is carried inside the Label string after a fixed prefix, and is
            // parsed back out below to find the category's name.
            var queryNaoAssociadosGroup = from a in queryNaoAssociados
                                   group a by a.Tipo into grp
                                          orderby grp.Key descending
                                   select new
                                   {
                                       Label = "ERRO EM QUEM RESERVOU" + grp.Key,
                                       Valor1 = (decimal)grp.Count(),
                                       Valor2 = (decimal)0
                                   };
            var queryRetornoNaoAssociados = queryNaoAssociadosGroup.ToList();
            if (queryRetornoNaoAssociados != null && queryRetornoNaoAssociados.Count > 0)
            {
                foreach (var tipo in queryRetornoNaoAssociados)
                {
                    objRetorno = new EstatisticaCategoriaModel();
                    int tipoId;
                    // Stripping the prefix and parsing recovers the key. Key 4 gives the prefix
                    // plus "4", which parses to 4, and the label becomes non-associate 4's Tipo
                    // plus " - NÃO SÓCIO". A null key leaves only the prefix; the empty remainder
                    // fails to parse, so the label stays as built.
                    objRetorno.Label = int.TryParse(tipo.Label.Replace("ERRO EM QUEM RESERVOU", ""), out tipoId)
                        ? nassociados.FirstOrDefault(y => y.Id == tipoId).Tipo + " - NÃO SÓCIO"
                        : tipo.Label;
                    objRetorno.Valor1 = tipo.Valor1;
                    objRetorno.Valor2 = tipo.Valor2;

                    lstRetorno.Add(objRetorno);
                }
            }

            return lstRetorno.ToArray();
        }

        /// <summary>
        /// Counts invoices per category: Valor1 is the number paid and Valor2 the number unpaid.
        /// Optional filters on Cancelada, the registration date range and the payment date range
        /// narrow the rows first.
        /// </summary>
        public EstatisticaCategoriaModel[] EstatisticasPorCategoriaETipoInscricao(EstatisticasFilterModel model)
        {
            List<EstatisticaCategoriaModel> lstRetorno = new List<EstatisticaCategoriaModel>();

            // The category id comes from AssociadoSgunId for associates and from
            // CategoriaNaoAssociadoId for everyone else. AsEnumerable ends the database query, so
            // every invoice is loaded and all the filters below run in memory.
            var queryAssociados = (from f in _context.Faturas
                select new
                {
                    EstaCancelada = f.AssociadoInscricao.Cancelada,
                    OpcaoPagamento = f.OpcaoPagamento,
                    ValorLiquido = f.ValorLiquido,
                    DataCadastro = f.AssociadoInscricao.DataCadastro,
                    Pago = f.Pago,
                    DataPagamento = f.DataPagamento,
                    TipoInscricao = (from c in f.ListaFaturaItem select c.Categoria.Tipo).FirstOrDefault(),
                    TipoAssociacao = f.Pessoa.TipoAssociacao,
                    CategoriaAssociado = f.Pessoa.TipoAssociacao == TipoAssociacaoE.Associado ? f.Pessoa.AssociadoSgunId : f.Pessoa.CategoriaNaoAssociadoId.Value
                }).AsEnumerable();

            // The filter applies only when Cancelada equals true or false. If the field is
            // nullable, a null value fails both comparisons and keeps cancelled and active rows
            // together.
            if ((model.Cancelada == true) || (model.Cancelada == false))
            {
                queryAssociados = queryAssociados.Where(x => x.EstaCancelada == model.Cancelada);
            }

            // Each bound applies only when set, where null or DateTime.MinValue means no limit.
            // Both ends are inclusive.
            if (model.PeriodoDe != null && model.PeriodoDe != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.DataCadastro >= model.PeriodoDe);
            }
            if (model.PeriodoAte != null && model.PeriodoAte != DateTime.MinValue)
            {
                queryAssociados =
                    queryAssociados.Where(x => x.DataCadastro <= model.PeriodoAte);
            }
            // The payment-date bounds also drop unpaid invoices. Setting either one leaves only
            // paid rows, so Valor2 then comes out as zero.
            if (model.PeriodoPagamentoDe != null && model.PeriodoPagamentoDe != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.Pago == true && x.DataPagamento >= model.PeriodoPagamentoDe);
            }
            if (model.PeriodoPagamentoAte != null &&
                model.PeriodoPagamentoAte != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.Pago == true && x.DataPagamento <= model.PeriodoPagamentoAte);
            }
            
            List<Associado> associados = _context.Associados.ToList();
            List<NaoAssociado> nassociados = _context.NaoAssociados.ToList();

            // Uses the same grouping, order and label rules as EstatisticasPorCategoria, here
            // splitting each group by Pago.
            var queryAssociadosGroup = from a in queryAssociados
                group a by new {a.TipoAssociacao, a.CategoriaAssociado} into grp
                orderby grp.Key.CategoriaAssociado descending
                select new EstatisticaCategoriaModel
                {
                    Label = grp.Key.TipoAssociacao == TipoAssociacaoE.Associado
                        ? associados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado).Tipo + " - Sócio"
                        : nassociados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado).Tipo + " - Não Sócio",
                    Valor1 = (decimal)grp.Count(y => y.Pago == true),
                    Valor2 = (decimal)grp.Count(y => y == null || y.Pago == false)
                };
            lstRetorno.AddRange(queryAssociadosGroup);

            return lstRetorno.ToArray();
        }

        /// <summary>
        /// Sums net invoice values per category and payment option, applying the same filters as
        /// EstatisticasPorCategoriaETipoInscricao. The result holds two rows per category. All
        /// unpaid rows come first (Valor1 Dinheiro, Valor2 Cielo), then all paid rows (Valor1 to
        /// Valor5 for Dinheiro, Cielo, Transferencia, Promissoria and Cheque). Callers tell the two
        /// kinds apart only by position.
        /// </summary>
        public EstatisticaCategoriaModel[] EstatisticasPorCategoriaEMeioPgto(EstatisticasFilterModel model)
        {
            List<EstatisticaCategoriaModel> lstRetorno = new List<EstatisticaCategoriaModel>();

            var queryAssociados = (from f in _context.Faturas
                                  select new
                {
                    EstaCancelada = f.AssociadoInscricao.Cancelada,
                    OpcaoPagamento = f.OpcaoPagamento,
                    ValorLiquido = f.ValorLiquido,
                    DataCadastro = f.AssociadoInscricao.DataCadastro,
                    Pago = f.Pago,
                    DataPagamento = f.DataPagamento,
                    TipoInscricao = (from c in f.ListaFaturaItem select c.Categoria.Tipo).FirstOrDefault(),
                    TipoAssociacao = f.Pessoa.TipoAssociacao,
                    CategoriaAssociado = f.Pessoa.TipoAssociacao == TipoAssociacaoE.Associado ? f.Pessoa.AssociadoSgunId : f.Pessoa.CategoriaNaoAssociadoId.Value
                }).AsEnumerable();

            if ((model.Cancelada == true) || (model.Cancelada == false))
            {
                queryAssociados = queryAssociados.Where(x => x.EstaCancelada == model.Cancelada);
            }

            if (model.PeriodoDe != null && model.PeriodoDe != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.DataCadastro >= model.PeriodoDe);
            }
            if (model.PeriodoAte != null && model.PeriodoAte != DateTime.MinValue)
            {
                queryAssociados =
                    queryAssociados.Where(x => x.DataCadastro <= model.PeriodoAte);
            }
            if (model.PeriodoPagamentoDe != null && model.PeriodoPagamentoDe != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.Pago == true && x.DataPagamento >= model.PeriodoPagamentoDe);
            }
            if (model.PeriodoPagamentoAte != null &&
                model.PeriodoPagamentoAte != DateTime.MinValue)
            {
                queryAssociados = queryAssociados.Where(x => x.Pago == true && x.DataPagamento <= model.PeriodoPagamentoAte);
            }


            List<Associado> associados = _context.Associados.ToList();
            List<NaoAssociado> nassociados = _context.NaoAssociados.ToList();


            // Unpaid rows sum only Dinheiro and Cielo amounts, and DefaultIfEmpty(0m) makes a
            // group with no match report 0. A category with unpaid Dinheiro invoices of 80 and 20
            // and no unpaid Cielo gets Valor1 100 and Valor2 0.
            var queryAssociadosGroup = from a in queryAssociados
                group a by new {a.TipoAssociacao, a.CategoriaAssociado} into grp
                orderby grp.Key.CategoriaAssociado descending
                                       select new EstatisticaCategoriaModel
                                       {
                                           Label = grp.Key.TipoAssociacao == TipoAssociacaoE.Associado
                                               ? associados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado)
                                                     .Tipo + " - Sócio"
                                               : nassociados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado)
                                                     .Tipo + " - Não Sócio",
                                           Valor1 =
                                               grp.Where(
                                                       y =>
                                                           y.OpcaoPagamento == OpcaoPagamento.Dinheiro && y.Pago == false)
                                                   .Select(y => y.ValorLiquido)
                                                   .DefaultIfEmpty(0m)
                                                   .Sum(),
                                           Valor2 =
                                               grp.Where(
                                                       y =>
                                                           y.OpcaoPagamento == OpcaoPagamento.Cielo && y.Pago == false)
                                                   .Select(y => y.ValorLiquido)
                                                   .DefaultIfEmpty(0m)
                                                   .Sum()
                                       };

            // queryAssociados is a deferred sequence, so this grouping and the next one each
            // enumerate it and run the invoice query again.
            lstRetorno.AddRange(queryAssociadosGroup);

            // Paid rows use the same grouping, order and labels, so both halves list the
            // categories in the same sequence.
            var queryPagosGroup = from a in queryAssociados
                group a by new {a.TipoAssociacao, a.CategoriaAssociado} into grp
                orderby grp.Key.CategoriaAssociado descending
                                          select new EstatisticaCategoriaModel
                                          {
                                              Label = grp.Key.TipoAssociacao == TipoAssociacaoE.Associado
                                                  ? associados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado)
                                                        .Tipo + " - Sócio"
                                                  : nassociados.FirstOrDefault(y => y.Id == grp.Key.CategoriaAssociado)
                                                        .Tipo + " - Não Sócio",
                                              Valor1 = grp.Where(
                                                      y =>
                                                          y.OpcaoPagamento == OpcaoPagamento.Dinheiro && y.Pago == true)
                                                  .Select(y => y.ValorLiquido)
                                                  .DefaultIfEmpty(0m)
                                                  .Sum(),
                                              Valor2 = grp.Where(
                                                      y => y.OpcaoPagamento == OpcaoPagamento.Cielo && y.Pago == true)
                                                  .Select(y => y.ValorLiquido)
                                                  .DefaultIfEmpty(0m)
                                                  .Sum(),
                                              Valor3 = grp.Where(
                                                      y =>
                                                          y.OpcaoPagamento == OpcaoPagamento.Transferencia &&
                                                          y.Pago == true)
                                                  .Select(y => y.ValorLiquido)
                                                  .DefaultIfEmpty(0m)
                                                  .Sum(),
                                              Valor4 = grp.Where(
                                                      y =>
                                                          y.OpcaoPagamento == OpcaoPagamento.Promissoria &&
                                                          y.Pago == true)
                                                  .Select(y => y.ValorLiquido)
                                                  .DefaultIfEmpty(0m)
                                                  .Sum(),
                                              Valor5 = grp.Where(
                                                      y => y.OpcaoPagamento == OpcaoPagamento.Cheque && y.Pago == true)
                                                  .Select(y => y.ValorLiquido)
                                                  .DefaultIfEmpty(0m)
                                                  .Sum()
                                          };

            // Paid rows are appended after all the unpaid rows.
            lstRetorno.AddRange(queryPagosGroup);

            return lstRetorno.ToArray();
        }

        #endregion //RELATÓRIOS - GERENCIAL
    }
}
