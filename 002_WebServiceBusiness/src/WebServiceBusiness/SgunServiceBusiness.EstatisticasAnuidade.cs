/*
 * Builds annual-fee statistics for one selected annuity year: a single raw SQL query through
 * Dapper loads one row per user of that year with their regional, association and charge data, and
 * the rows are then filtered by the charge update period. Each row is projected into a flat record
 * with defaults for missing values. That record list is split into paying members (Associados) and
 * open charges (Receber). Counts and net-value sums are then grouped by association type or by
 * regional and stored in the sections of EstatisticasAnuidadeModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SgunModels.Reports;
using Business;
using System.Linq.Expressions;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using Business.Repositories;
using Data.Entities.Anuidade;
using Dapper;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Data;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Lista de estatisticas de acordo com a anuidade
        /// </summary>
        /// <param name="model">Filtro com o id da anuidade selecionada e o período</param>
        /// <returns>Estatisticas da anuidade selecionada</returns>
        public EstatisticasAnuidadeModel GetEstatisticasByAnuidade(EstatisticasFilterModel model)
        {
            // All the work runs inside the lambda handed to Execute together with the operation
            // name and the filter; the model the lambda returns is what this method returns.
            return Execute("GetEstatisticasByAnuidade", model, (unit) =>
            {
                // Turns off Entity Framework's automatic change detection on the unit's context;
                // the method only reads data and writes nothing back.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
                unit.GetRepAnuidadeGerada();
                unit.GetRepUsuario();
                unit.GetRepRegional();

                EstatisticasAnuidadeModel model2 = new EstatisticasAnuidadeModel();

                // Holds the year (AnoAnuidade) of the annuity whose Id was sent, not an id; First
                // throws InvalidOperationException when no annuity has that Id.
                int IdAno = unit.GetRepAnuidade().First(x => x.Id == model.Id).AnoAnuidade;

                List<EstatisticaAnuidadeBaseModel> movimentacoes = new List<EstatisticaAnuidadeBaseModel>();

                // The statistics query runs on its own SqlConnection built from the "SgunEntities"
                // connection string, outside the unit's context, and the using block closes it
                // once the list is read.
                var cnstr = WebConfigurationManager.ConnectionStrings["SgunEntities"].ConnectionString;
                using (SqlConnection conexao = new SqlConnection(cnstr))
                {
                    conexao.Open();
                    SqlCommand sqlComando = new SqlCommand();

                    // Returns one row per non-deleted user registered in the year, joined to their
                    // regional; association, the user's lowest-Id AnuidadeGerada for the annuity,
                    // its non-deleted Cobranca and its Pagamento are LEFT JOINs and may be null. A
                    // charge with several Pagamento rows yields one row per payment.
                    movimentacoes = conexao.Query<EstatisticaAnuidadeBaseModel>(@"SELECT U.Id
                                                                  ,U.Login
                                                                  ,U.DataInclusao
			                                                      ,UA.Ano
			                                                      ,R.Descricao AS Regional
			                                                      ,REL.AssociadoId
			                                                      ,AD.Tipo
			                                                      ,REL.ValidacaoGarnezo
			                                                      ,C.Id AS CobrancaId
			                                                      ,C.DataAtualizacao
			                                                      ,C.StatusCobranca
			                                                      ,C.ValorLiquido
                                                                  ,C.IsDeleted
			                                                      ,P.OpcaoPagamento
                                                              FROM Usuario U
                                                              JOIN UsuarioAno UA ON UA.UsuarioId = U.Id
                                                              JOIN Regional R ON R.Id = UA.RegionalId
                                                              JOIN Anuidade A ON A.AnoAnuidade = UA.Ano
                                                              LEFT JOIN RelUsuarioAssociado REL ON REL.Id = UA.RelUsuarioAssociadoId
                                                              LEFT JOIN Associado AD ON AD.Id = REL.AssociadoId
                                                              LEFT JOIN AnuidadeGerada AG ON AG.UsuarioId = U.Id AND AG.AnuidadeId = A.Id  AND AG.Id = (SELECT MIN(Id) FROM  AnuidadeGerada WHERE UsuarioId = U.Id AND AnuidadeId = A.Id)
                                                              LEFT JOIN Cobranca C ON C.Id = AG.CobrancaId AND C.IsDeleted = 0
                                                              LEFT JOIN Pagamento P ON P.CobrancaId = C.Id
                                                            WHERE UA.Ano = @Ano AND U.IsDeleted = 0 ", new { Ano = IdAno }).ToList();
                }


                //Pegando apenas as movimentações dentro do período pesquisado
                if (model.PeriodoDe != DateTime.MinValue)
                {
                    // Keeps users without a charge whatever the period; a charge row survives only
                    // if DataAtualizacao is set and not earlier than PeriodoDe. DateTime.MinValue
                    // means no lower bound.
                    movimentacoes = movimentacoes
                        .Where(x =>
                        {
                            if (x.CobrancaId.HasValue)
                            {
                                var data = model.PeriodoDe;

                                // A charge with no update date cannot be placed in the period, so
                                // it is left out.
                                if (!x.DataAtualizacao.HasValue)
                                    return false;
                                return x.DataAtualizacao >= data;

                            }
                            else
                                return true;

                        }
                        )
                    .ToList();
                }

                // DateTime.MinValue means no upper bound. The filter object is changed in place,
                // so the caller's PeriodoAte ends up one day later.
                if (model.PeriodoAte != DateTime.MinValue)
                {
                    //Comparação de menor que, então somando mais um dia, pois a partir de 0 hs
                    model.PeriodoAte = model.PeriodoAte.AddDays(1);
                    // PeriodoAte is compared with a strict less-than after adding a day: a
                    // PeriodoAte of midnight on day D becomes midnight on D+1, so an update at
                    // 18:00 on D passes and one at 00:00 on D+1 does not.
                    movimentacoes = movimentacoes
                        .Where(x =>
                        {
                            if (x.CobrancaId.HasValue)
                            {
                                var data = model.PeriodoAte;

                                if (!x.DataAtualizacao.HasValue)
                                    return false;
                                return x.DataAtualizacao < data;

                            }
                            else
                                return true;

                        }

                        ).ToList();
                }


                //Criando objeto anônimo, trazendo uma lista de objetos dinâmicos
                var usuarios = movimentacoes.Select(u => new
                {
                    AssociadoId = u.AssociadoId != null ? u.AssociadoId.GetValueOrDefault() : 0,
                    Tipo = u.Tipo ?? "",
                    r = u.Regional,
                    ValidacaoGarnezo = u.AssociadoId != null && u.ValidacaoGarnezo == ValidacaoGarnezo.Regularizado ? true : false,
                    StatusCobranca = u.StatusCobranca != null ? u.StatusCobranca.GetValueOrDefault() : StatusCobranca.Cancelada,
                    ValorLiquido = u.ValorLiquido != null ? u.ValorLiquido.GetValueOrDefault() : 0,
                    OpcaoPagamento = u.OpcaoPagamento != null ? u.OpcaoPagamento.GetValueOrDefault() : OpcaoPagamento.Boleto,
                    u.Login
                }).ToList();


                // Paying members: an association id above 0 other than 6 and a Regular charge.
                // Rows without a charge got StatusCobranca Cancelada in the projection above, so
                // they never reach this list or Receber; a charge without a payment got
                // OpcaoPagamento Boleto.
                var Associados = usuarios.Where(x => x.AssociadoId > 0 && x.AssociadoId != 6 && x.StatusCobranca == StatusCobranca.Regular);
                // Amounts still to receive: the same association-id rule, but a charge that is
                // neither Regular nor Cancelada.
                var Receber = usuarios.Where(x => x.AssociadoId > 0 && x.AssociadoId != 6 && (x.StatusCobranca != StatusCobranca.Regular && x.StatusCobranca != StatusCobranca.Cancelada));

                // The adimplente and inadimplente predicates are exact opposites, so
                // TotalAdimplentes + TotalInadimplentes always equals Total. Association ids 1 and
                // 7 count as adimplente whether or not ValidacaoGarnezo is Regularizado. Dados has
                // one entry per association Tipo, with null Tipo shown as an empty label, sorted
                // by label.
                model2.Associados = new EstatisticaInAdimplenteModel()
                {
                    Total = Associados.Count(),
                    TotalAdimplentes = Associados.Count(a => a.AssociadoId == 1 || a.AssociadoId == 7 || a.ValidacaoGarnezo),
                    TotalInadimplentes = Associados.Count(a => a.AssociadoId != 1 && a.AssociadoId != 7 && !a.ValidacaoGarnezo),
                    Dados =
                      Associados.GroupBy(a => a.Tipo).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key,
                          Valor1 = x.Count(a => a.AssociadoId == 1 || a.AssociadoId == 7 || a.ValidacaoGarnezo),
                          Valor2 = x.Count(a => a.AssociadoId != 1 && a.AssociadoId != 7 && !a.ValidacaoGarnezo),

                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };


                //NaoAssociados
                model2.NaoAssociados = new EstatisticaInAdimplenteModel()
                {

                    Dados = new List<EstatisticaCategoriaModel>()
                };


                #region Receber

                // Sums ValorLiquido of the open charges; DefaultIfEmpty(0) makes every sum 0 when
                // no row matches. Rows whose payment option is neither Boleto nor CartaoDeCredito
                // count in Total but in neither split, so TotalBoleto + TotalCartao can be less
                // than Total. Each type label gets the suffix " - Sócio".
                model2.Receber = new EstatisticaFormaPagamentoModel()
                {

                    Total = Receber.Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                    TotalBoleto = Receber.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                    TotalCartao = Receber.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                    Dados =
                      Receber.GroupBy(x => x.Tipo).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key + " - Sócio",
                          Valor1 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                          Valor2 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum()

                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };

                #endregion

                #region Recebido
                // The same breakdown as Receber, but over the Regular charges of paying members,
                // so it shows amounts already received.
                model2.Recebido = new EstatisticaFormaPagamentoModel()
                {

                    Total = Associados.Sum(y => y.ValorLiquido),
                    TotalBoleto = Associados.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                    TotalCartao = Associados.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                    Dados =
                      Associados.GroupBy(a => a.Tipo).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key + " - Sócio",
                          Valor1 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                          Valor2 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum()
                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };

                #endregion



                #region Usuarios

                // Counts every loaded row, including users without a charge. TotalNaoAssociados is
                // the complement of TotalAssociados, so the two add up to Total. The per-regional
                // Dados uses the same pair of opposite conditions, with members in Valor1 and
                // everyone else in Valor2.
                model2.Usuarios = new EstatisticaUsuariosModel()
                {
                    Total = usuarios.Count(),
                    TotalAssociados = usuarios.Count(x => x.AssociadoId > 0 && x.AssociadoId != 6 && x.StatusCobranca == StatusCobranca.Regular),
                    TotalNaoAssociados = usuarios.Count(x => (x.AssociadoId <= 0 || x.AssociadoId == 6) || x.StatusCobranca != StatusCobranca.Regular),
                    Dados =
                      usuarios.GroupBy(x => x.r).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key,
                          Valor1 = x.Count(y => y.AssociadoId > 0 && y.AssociadoId != 6 && y.StatusCobranca == StatusCobranca.Regular),
                          Valor2 = x.Count(y => !(y.AssociadoId > 0 && y.AssociadoId != 6 && y.StatusCobranca == StatusCobranca.Regular))
                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };


                #endregion

                // Copies the totals already worked out for Receber and only regroups the open
                // charges by regional instead of by type.
                model2.ReceberByRegional = new EstatisticaFormaPagamentoModel()
                {
                    Total = model2.Receber.Total,
                    TotalBoleto = model2.Receber.TotalBoleto,
                    TotalCartao = model2.Receber.TotalCartao,
                    Dados =
                      Receber.GroupBy(x => x.r).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key,
                          Valor1 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                          Valor2 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum()

                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };

                // Copies the Recebido totals and regroups the paying members by regional, with
                // boleto in Valor1 and card in Valor2.
                model2.RecebidoByRegional = new EstatisticaFormaPagamentoModel()
                {

                    Total = model2.Recebido.Total,
                    TotalBoleto = model2.Recebido.TotalBoleto,
                    TotalCartao = model2.Recebido.TotalCartao,
                    Dados =
                      Associados.GroupBy(x => x.r).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key,
                          Valor1 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum(),
                          Valor2 = x.Where(y => y.OpcaoPagamento == OpcaoPagamento.CartaoDeCredito).Select(y => y.ValorLiquido).DefaultIfEmpty(0).Sum()
                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };


                // TotalPendentes takes the same value as TotalInadimplentes. Every row in
                // Associados already has a Regular charge, so Valor1 gives the same count as the
                // adimplente rule above, and Valor2 and Valor3 both give the inadimplente count.
                // For example, a regional with ids 1, 7 and 3, where only the id 3 member is
                // unvalidated, gets Valor1 = 2, Valor2 = 1 and Valor3 = 1.
                model2.AssociadosByRegional = new EstatisticaInAdimplenteModel()
                {
                    Total = model2.Associados.Total,
                    TotalAdimplentes = model2.Associados.TotalAdimplentes,
                    TotalPendentes = model2.Associados.TotalInadimplentes,
                    TotalInadimplentes = model2.Associados.TotalInadimplentes,
                    Dados =
                      Associados.GroupBy(x => x.r).Select(x => new EstatisticaCategoriaModel()
                      {
                          Label = x.Key,
                          Valor1 = x.Count(a => a.AssociadoId == 7 || (a.StatusCobranca == StatusCobranca.Regular && (a.AssociadoId == 1 || a.ValidacaoGarnezo))),
                          Valor2 = x.Count(a => a.AssociadoId != 7 && (a.StatusCobranca != StatusCobranca.Regular || (a.AssociadoId != 1 && !a.ValidacaoGarnezo))),
                          Valor3 = x.Count(a => a.StatusCobranca == StatusCobranca.Regular && (a.AssociadoId != 1 && a.AssociadoId != 7 && !a.ValidacaoGarnezo))
                      }
                                                      ).OrderBy(x => x.Label).ToList()
                };



                // Only the sections filled above carry data; NaoAssociados keeps an empty Dados
                // list and default totals.
                return model2;
            });
        }

    }
}
