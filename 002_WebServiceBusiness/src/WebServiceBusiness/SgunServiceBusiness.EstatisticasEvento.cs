/*
 * Builds the statistics report for one event's registrations, charges and coupons, with counts and
 * money totals grouped by identifier and association type. Deferred database queries over
 * registrations and over non-deleted, non-cancelled charges are narrowed by optional registration
 * and payment periods, then loaded once. After that, everything runs in memory: rows are split by
 * whether the charge counts as finalized and summed per payment option. Each group gets a year
 * looked up from fully loaded member and non-member lists. Coupon figures come from a separate
 * query of the event's coupons, and the filter model passed in is modified when end dates are
 * given.
 */
using System;
using System.Linq;
using Business;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using System.Data.Entity;
using System.Web;
using Uol.PagSeguro.Constants;
using BoletoNet;
using Business.Utils;
using System.Data;
using Data;
using System.Configuration;
using System.Security.Cryptography;
using System.Transactions;
using SgunModels.Reports;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// Fills Incritos (registration counts), Receber (values over all filtered registrations),
        /// Recebido (values over finalized charges only), and Cupons and CuponsUsados (coupon
        /// counts). A DateTime.MinValue in any period field means that filter is skipped.
        /// </summary>
        public EstatisticasEventoModel GetEstatisticasEvento(EstatisticasFilterModel model)
        {
            using (var unit = new UnitOfWork())
            {
                // Nothing is saved in this method, so EF's change-tracking scans are switched off
                // for the reads.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;

                var repinscricao = unit.GetRepInscricao();
                var repcobranca = unit.GetRepCobranca();
                var repcupom = unit.GetRepCupom();
                var repusuario = unit.GetRepUsuario();
                var relassociados = unit.GetRepRelAssociados();

                var ret = new EstatisticasEventoModel();
                var inscritos = repinscricao.Where(x => x.EventoId == model.Id);
                // Cancelled and soft-deleted charges are dropped here. A registration whose only
                // charge is cancelled therefore gets no charge in the left join below and counts
                // as unpaid with a value of 0.
                var cobrancas = repcobranca.Where(x => !x.IsDeleted && x.StatusCobranca != StatusCobranca.Cancelada);
                // Tokens are lowered on both sides so the match ignores case. When there is no
                // Pagamento, the option defaults to BoletoDeposito. The charge counts as finalized
                // for Finalizada or Confirmada status, or when its receivable has a payment date.
                // The value is the receivable's ValorPago, else ValorLiquido when positive, else
                // ValorSemParcelamento; for example, no receivable, ValorLiquido 0 and
                // ValorSemParcelamento 150 give 150.
                var query = from i in inscritos join c in cobrancas on i.TokenCobranca.ToLower() equals c.TokenCobranca.ToLower()
                            where i.EventoId == model.Id
                            select new { TokenCobranca = c.TokenCobranca, Recebivel = c.Pagamento != null ? c.Pagamento.Recebivel : null, OpcaoPagamento = c.Pagamento != null ? c.Pagamento.OpcaoPagamento : OpcaoPagamento.BoletoDeposito, StatusCobranca = c.StatusCobranca, StatusFinalizado = c.StatusCobranca == StatusCobranca.Finalizada || c.StatusCobranca == StatusCobranca.Confirmada || (c.Pagamento != null && c.Pagamento.Recebivel != null && c.Pagamento.Recebivel.DataPagamento != null), DataAtualizacao = c.Pagamento != null && c.Pagamento.Recebivel != null ? c.Pagamento.Recebivel.DataPagamento : c.DataAtualizacao != DateTime.MinValue ? c.DataAtualizacao : DateTime.MinValue, ValorLiquido = c.Pagamento != null && c.Pagamento.Recebivel != null ? c.Pagamento.Recebivel.ValorPago : (c.ValorLiquido > 0 ? c.ValorLiquido : c.ValorSemParcelamento) };

                // A payment-period start keeps only charges whose receivable was paid on or after
                // it, so charges without a receivable are dropped.
                if (model.PeriodoPagamentoDe != DateTime.MinValue)
                {
                    query = query.Where(x => x.Recebivel != null && x.Recebivel.DataPagamento >= model.PeriodoPagamentoDe);
                }
                if (model.PeriodoPagamentoAte != DateTime.MinValue)
                {
                    // One day is added so a date-only end bound covers the whole day: an end of
                    // 10/03 00:00 becomes 11/03 00:00, so a payment at 10/03 15:00 passes. The
                    // extended value is written back to the caller's model and is reused by the
                    // query2 filter below.
                    model.PeriodoPagamentoAte = model.PeriodoPagamentoAte.AddDays(1);
                    query = query.Where(x => x.Recebivel != null && x.Recebivel.DataPagamento <= model.PeriodoPagamentoAte);
                }

                var cupons = repcupom.Where(x => x.EventoId == model.Id);

                // This is a left join, so every registration of the event is kept, and d is null
                // when no charge survived the filters above. For such rows the option falls back
                // to BoletoDeposito, the value to 0, the payment date to DateTime.MinValue and
                // cobrancaFinalizada to false. A finalized charge contributes its receivable's
                // ValorPago, or 0 without a receivable, so a Confirmada charge with no receivable
                // adds nothing. An open charge contributes the value projected in query.
                var query2 = from i in inscritos
                             join c in query on i.TokenCobranca.ToLower() equals c.TokenCobranca.ToLower() into cjoin
                             from d in cjoin.DefaultIfEmpty()
                             select new { Pago = d != null && d.StatusCobranca == StatusCobranca.Confirmada || d.StatusCobranca == StatusCobranca.Finalizada, OpcaoPagamento = d != null ? d.OpcaoPagamento : OpcaoPagamento.BoletoDeposito, ValorLiquido = d != null ? (d.StatusFinalizado ? (d.Recebivel != null ? d.Recebivel.ValorPago : 0) : d.ValorLiquido) : 0, DataPagamento = d != null ? d.DataAtualizacao : DateTime.MinValue, CodigoIdentificadorCupom = i.CodigoIdentificadorCupom, DataCadastro = i.DataCadastro, TipoAssociacao = i.TipoAssociacao, CategoriaAssociado = i.CategoriaAssociado, cobrancaFinalizada = d != null && d.StatusFinalizado } ;
                            
                if (model.PeriodoDe != DateTime.MinValue)
                {
                    query2 = query2.Where(x => x.DataCadastro >= model.PeriodoDe);
                }
                if (model.PeriodoAte != DateTime.MinValue)
                {
                    // The same one-day extension as for the payment end; the extended bound also
                    // feeds the coupon filter below.
                    model.PeriodoAte = model.PeriodoAte.AddDays(1);
                    query2 = query2.Where(x => x.DataCadastro <= model.PeriodoAte);
                }
                // Coupon issue dates use the registration period bounds, so PeriodoAte affects
                // which coupons are counted.
                if (model.PeriodoDe != DateTime.MinValue)
                {
                    cupons = cupons.Where(x => x.DataEmissao >= model.PeriodoDe);
                }
                if (model.PeriodoAte != DateTime.MinValue)
                {
                    cupons = cupons.Where(x => x.DataEmissao <= model.PeriodoAte);
                }

                // This filter is needed again because the left join brings back registrations
                // whose charge was filtered out, with DataPagamento equal to MinValue. A start
                // bound removes those rows, leaving only registrations paid within the period. An
                // end bound alone keeps them, since MinValue is below any end date.
                if (model.PeriodoPagamentoDe != DateTime.MinValue)
                {
                    query2 = query2.Where(x => x.DataPagamento >= model.PeriodoPagamentoDe);
                }
                if (model.PeriodoPagamentoAte != DateTime.MinValue)
                {
                    query2 = query2.Where(x => x.DataPagamento <= model.PeriodoPagamentoAte);
                }

                // This is the single load of registration rows; every grouping and sum after it is
                // LINQ to Objects over this list.
                var sqlTotal = query2.ToList();
                // Rows with no charge at all count as inadimplentes, so the two counts always add
                // up to Total.
                var sqlAdimplentes = sqlTotal.Where(x => x.cobrancaFinalizada);
                var sqlInadimplentes = sqlTotal.Where(x => !x.cobrancaFinalizada);

                var _associados = unit.GetAssociados().GetAll(true).ToList();
                var _nassociados = unit.GetNaoAssociados().GetAll(true).ToList();

                // Rows are grouped by identifier and association type and counted. For
                // NaoAssociado, the year comes from the non-member whose CPFCNPJ equals the
                // identifier; otherwise it comes from the member whose NumeroRegistro equals it.
                // The first match wins, and no match gives the default. The query is deferred, so
                // each later enumeration repeats the grouping and lookups.
                var _categorias = from h in sqlTotal
                                  group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                  select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Count() };

                ret.Incritos = new EstatisticaInAdimplenteModel
                {
                    Total = sqlTotal.Count(),
                    TotalAdimplentes = sqlAdimplentes.Count(),
                    TotalInadimplentes = sqlInadimplentes.Count(),
                    Dados = _categorias.OrderBy(x => x.Cupom).ToList(),
                };

                // This uses the same grouping as _categorias but keeps only boleto rows and sums
                // values instead of counting; the card query below mirrors it.
                var _apagarCategoria = from h in sqlTotal
                                       where h.OpcaoPagamento == OpcaoPagamento.BoletoDeposito
                                       group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                       select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };
                var _cartaoCategoria = from h in sqlTotal
                                       where h.OpcaoPagamento == OpcaoPagamento.CartaoCredito
                                       group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                       select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };

                // Total covers every payment option, but Dados adds only the boleto and card sums,
                // so cheque, cash or transfer values reach Total but not the category rows.
                // DefaultIfEmpty with the null check makes an empty list sum to 0. Category rows
                // match the option sums by identifier and year only, and a missing option adds 0;
                // for example, boleto 100 and no card give 100.
                ret.Receber = new EstatisticaFormaPagamentoModel
                {
                    Total = sqlTotal.DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalBoleto = sqlTotal.Where(x => x.OpcaoPagamento == OpcaoPagamento.BoletoDeposito).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalCartao = sqlTotal.Where(x => x.OpcaoPagamento == OpcaoPagamento.CartaoCredito).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    Dados = _categorias.Select(x => new EstatisticaCategoriaModel { Ano = x.Ano, Cupom = x.Cupom, Inscritos = (from i in _apagarCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault() + (from i in _cartaoCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault() }).ToList()
                };

                // The received figures repeat the per-option sums over finalized rows only,
                // covering boleto, card, cheque, cash and transfer.
                var _apagarFCategoria = from h in sqlAdimplentes
                                        where h.OpcaoPagamento == OpcaoPagamento.BoletoDeposito
                                        group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                        select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };
                var _cartaoFCategoria = from h in sqlAdimplentes
                                        where h.OpcaoPagamento == OpcaoPagamento.CartaoCredito
                                        group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                        select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };
                var _chequeFCategoria = from h in sqlAdimplentes
                                        where h.OpcaoPagamento == OpcaoPagamento.Cheque
                                        group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                        select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };
                var _dinheiroFCategoria = from h in sqlAdimplentes
                                          where h.OpcaoPagamento == OpcaoPagamento.Dinheiro
                                          group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                          select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };
                var _depFCategoria = from h in sqlAdimplentes
                                     where h.OpcaoPagamento == OpcaoPagamento.TransferenciaDeposito
                                     group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                     select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Sum(i => i.ValorLiquido) };

                // Dados still walks every category from _categorias, so a category with no
                // finalized payment gets a row with 0. Each row adds the five option sums found
                // for its identifier and year.
                ret.Recebido = new EstatisticaFormaPagamentoModel
                {
                    Total = sqlAdimplentes.DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalBoleto = sqlAdimplentes.Where(x => x.OpcaoPagamento == OpcaoPagamento.BoletoDeposito).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalCartao = sqlAdimplentes.Where(x => x.OpcaoPagamento == OpcaoPagamento.CartaoCredito).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalCheque = sqlAdimplentes.Where(x => x.OpcaoPagamento == OpcaoPagamento.Cheque).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalDinheiro = sqlAdimplentes.Where(x => x.OpcaoPagamento == OpcaoPagamento.Dinheiro).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    TotalDeposito = sqlAdimplentes.Where(x => x.OpcaoPagamento == OpcaoPagamento.TransferenciaDeposito).DefaultIfEmpty().Sum(x => x != null ? x.ValorLiquido : 0),
                    Dados = _categorias.Select(x => new EstatisticaCategoriaModel { Ano = x.Ano, Cupom = x.Cupom, Inscritos = (from i in _apagarFCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault()
                                                                                                                                                     + (from i in _cartaoFCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault()
                                                                                                                                                    + (from i in _chequeFCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault()
                                                                                                                                                    + (from i in _dinheiroFCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault()
                                                                                                                                                    + (from i in _depFCategoria where i.Cupom == x.Cupom && i.Ano == x.Ano select i.Inscritos).FirstOrDefault()}).ToList()
                };

                // This counts the event's coupons in the registration period whether or not any
                // registration used them, split into sponsored and non-sponsored.
                ret.Cupons = new EstatisticaInAdimplenteModel
                {
                    Total = cupons.Count(),
                    TotalAdimplentes = cupons.Count(x => x.Patrocinado == true),
                    TotalInadimplentes = cupons.Count(x => x.Patrocinado == false)
                };

                // The in-memory rows join the coupon query on an exact, case-sensitive string
                // match, unlike the lowered token join above. Because _cupons is deferred, the
                // three counts and the grouping below each run the coupon query again. A
                // registration yields one row per matching coupon.
                var _cupons = from s in (sqlTotal.Where(x => x.CodigoIdentificadorCupom != null))
                              join c in cupons on s.CodigoIdentificadorCupom equals c.CodigoIdentificador
                              select new { TipoAssociacao = s.TipoAssociacao, Ano = c.DataEmissao.Year, CodigoIdentificadorCupom = s.CodigoIdentificadorCupom, Patrocinado = c.Patrocinado };

                // The coupon's issue year carried in _cupons is not used for Ano here; the year is
                // looked up from the member lists as in _categorias.
                var _categorias2 = from h in _cupons
                                   group h by new { h.CodigoIdentificadorCupom, h.TipoAssociacao } into g
                                   select new EstatisticaCategoriaModel { Ano = g.Key.TipoAssociacao == TipoAssociacaoE.NaoAssociado ? (from x in _nassociados where x.CPFCNPJ == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault() : (from x in _associados where x.NumeroRegistro == g.Key.CodigoIdentificadorCupom select x.Endereco.Ano).FirstOrDefault(), Cupom = g.Key.CodigoIdentificadorCupom, Inscritos = g.Count() };

                ret.CuponsUsados = new EstatisticaInAdimplenteModel
                {
                    Total = _cupons.Count(),
                    TotalAdimplentes = _cupons.Count(x => x.Patrocinado == true),
                    TotalInadimplentes = _cupons.Count(x => x.Patrocinado == false),
                    Dados = _categorias2.OrderBy(x => x.Cupom).ToList(),
                };

                // All returned figures are already materialized, so disposing the unit of work
                // here leaves the result usable.
                return ret;
            }
        }


    }
}
