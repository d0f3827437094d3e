/*
 * Builds the statistics report for one event from its active registrations, their charges and its
 * coupons, optionally limited to a registration or issue date window. Registrations are
 * left-joined to charges by a case-insensitive token, and every figure is a count or sum over that
 * joined set, split by paid and unpaid status, payment option and membership category. Coupon
 * figures come from the coupon set and from its inner join with the registrations. Change
 * detection on the context is turned off while the queries run and turned back on before the
 * result is returned.
 */
using Boleto.Net;
using Boleto.Net.Geradores;
using Boleto.Net.Tipos;
using Business;
using Business.Repositories;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Transactions;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Exception;
using Uol.PagSeguro.Resources;

namespace WebServiceBusiness
{
    public partial class CaltevoServiceBusiness
    {

        /// <summary>
        /// Each Count, Sum and ToList below runs its own evaluation of the composed queries, so the
        /// same filters and joins are evaluated many times.
        /// </summary>
        private CaltevoModels.Reports.EstatisticasEventoModel ObterEstatisticasReportEvento(CaltevoModels.Reports.EstatisticaEventoReportModel model)
        {

            var unit = Unit;
            unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
            var rInscricao = unit.GetRepInscricao();
            var rCobranca = unit.GetRepCobranca();
            var rCupom = unit.GetRepCupom();
            var rUsuario = unit.GetRepUsuario();

            #region Estatisticas
            CaltevoModels.Reports.EstatisticasEventoModel ret = new CaltevoModels.Reports.EstatisticasEventoModel();
            var inscricoes = rInscricao.Where(x => x.EventoId == model.Id).Where(x => x.Inativa == false);
            // DateTime.MinValue means the bound was not given. Both bounds are inclusive, so with
            // only PeriodoDe set, every registration from that moment onward is kept.
            if (model.PeriodoDe != DateTime.MinValue)
            {
                inscricoes = inscricoes.Where(x => x.DataCadastro >= model.PeriodoDe);
            }
            if (model.PeriodoAte != DateTime.MinValue)
            {
                inscricoes = inscricoes.Where(x => x.DataCadastro <= model.PeriodoAte);
            }
            // Coupons use the same window, but on their issue date rather than the registration
            // date.
            var cupoms = rCupom.Where(x => x.EventoId == model.Id);
            if (model.PeriodoDe != DateTime.MinValue)
            {
                cupoms = cupoms.Where(x => x.DataEmissao >= model.PeriodoDe);
            }
            if (model.PeriodoAte != DateTime.MinValue)
            {
                cupoms = cupoms.Where(x => x.DataEmissao <= model.PeriodoAte);
            }
            // GroupJoin followed by DefaultIfEmpty and SelectMany forms a left outer join. A
            // registration with no charge gives one pair whose c is null, and one with two charges
            // gives two pairs. For example, three registrations where one has two charges and one
            // has none give four pairs. A null registration token is compared as an empty string.
            var inscJoinCob = inscricoes.GroupJoin(rCobranca.GetAll(),
               i => (i.TokenCobranca ?? "").ToLower(),
               c => c.TokenCobranca.ToLower(),
               (i, c) => new { Inscricoes = i, Cobrancas = c.DefaultIfEmpty() })
               .SelectMany(a => a.Cobrancas.Select(b => new { i = a.Inscricoes, c = b }));
            // Pairs with no charge count as unpaid, together with open and not-sent charges.
            var inadimplentes = inscJoinCob.Where(x => x.c.StatusCobranca == StatusCobrancaE.Aberta || x.c.StatusCobranca == StatusCobrancaE.NaoEnviada || x.c == null);
            // Only settled charges count as paid. Charges in any other status fall in neither
            // group, so Total can exceed the paid count plus the unpaid count.
            var adimplentes = inscJoinCob.Where(x => x.c.StatusCobranca == StatusCobrancaE.Quitada);

            // These lists supply the labels: a group's CategoriaAssociado is looked up by Id in
            // the associate or non-associate list, depending on TipoAssociacao, and the matching
            // suffix is appended.
            var associados = unit.GetAssociados().GetAll(true);
            var nassociados = unit.GetNaoAssociados().GetAll(true);
            // Per category, Valor1 is the paid count and Valor2 is the unpaid count, and the rows
            // are ordered by label.
            ret.Incritos = new EstatisticaInAdimplenteModel()
            {
                Total = inscJoinCob.Count(),
                TotalAdimplentes = adimplentes.Count(),
                TotalInadimplentes = inadimplentes.Count(),
                Dados = inscJoinCob
                .GroupBy(x => new { TipoAssociacao = x.i.TipoAssociacao, CategoriaAssociado = x.i.CategoriaAssociado })
                .Select(x => new EstatisticaCategoriaModel()
                {
                    Label = (x.Key.TipoAssociacao == TipoAssociacaoE.Associado
                        ? associados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Associado"
                        : nassociados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Não Associado"),
                    Valor1 = x.Count(y => y.c.StatusCobranca == StatusCobrancaE.Quitada),
                    Valor2 = x.Count(y => y.c.StatusCobranca == StatusCobrancaE.Aberta || y.c.StatusCobranca == StatusCobrancaE.NaoEnviada || y.c == null),
                }).OrderBy(x => x.Label).ToList()
            };
            // The amount still to receive sums each unpaid charge's ValorLiquido. The boleto and
            // card totals only include charges that have a Pagamento, and DefaultIfEmpty(0) makes
            // an empty set sum to zero. The per-category values leave out pairs with no charge and
            // are not sorted.
            ret.Receber = new EstatisticaFormaPagamentoModel()
            {
                Total = inadimplentes.Select(y => y.c.ValorLiquido).DefaultIfEmpty(decimal.Zero).Sum(),
                TotalBoleto = inadimplentes.Where(x => x.c.Pagamento != null && x.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Boleto).Select(y => y.c.ValorLiquido).DefaultIfEmpty(decimal.Zero).Sum(),
                TotalCartao = inadimplentes.Where(x => x.c.Pagamento != null && x.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Cartao).Select(y => y.c.ValorLiquido).DefaultIfEmpty(decimal.Zero).Sum(),
                Dados = inscJoinCob
                .GroupBy(x => new { TipoAssociacao = x.i.TipoAssociacao, CategoriaAssociado = x.i.CategoriaAssociado })
                .Select(x => new EstatisticaCategoriaModel()
                {
                    Label = (x.Key.TipoAssociacao == TipoAssociacaoE.Associado
                        ? associados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Associado"
                        : nassociados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Não Associado"),
                    Valor1 = x.Where(y => y.c.Pagamento != null && y.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Boleto && (y.c.StatusCobranca == StatusCobrancaE.Aberta || y.c.StatusCobranca == StatusCobrancaE.NaoEnviada)).Select(y => y.c.ValorLiquido).DefaultIfEmpty(new decimal(0)).Sum(),
                    Valor2 = x.Where(y => y.c.Pagamento != null && y.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Cartao && (y.c.StatusCobranca == StatusCobrancaE.Aberta || y.c.StatusCobranca == StatusCobrancaE.NaoEnviada)).Select(y => y.c.ValorLiquido).DefaultIfEmpty(new decimal(0)).Sum(),
                }).ToList()
            };
            // The amount received uses the paid amount recorded on the payment's receivable, not
            // the charge's net value. Per category, Valor1 is boleto and Valor2 is card, counting
            // settled charges only.
            ret.Recebido = new EstatisticaFormaPagamentoModel()
            {
                Total = adimplentes.Select(y => y.c.Pagamento.Recebivel.ValorPago).DefaultIfEmpty(decimal.Zero).Sum(),
                TotalBoleto = adimplentes.Where(x => x.c.Pagamento != null && x.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Boleto).Select(y => y.c.Pagamento.Recebivel.ValorPago).DefaultIfEmpty(decimal.Zero).Sum(),
                TotalCartao = adimplentes.Where(x => x.c.Pagamento != null && x.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Cartao).Select(y => y.c.Pagamento.Recebivel.ValorPago).DefaultIfEmpty(decimal.Zero).Sum(),
                Dados = inscJoinCob
                .GroupBy(x => new { TipoAssociacao = x.i.TipoAssociacao, CategoriaAssociado = x.i.CategoriaAssociado })
                .Select(x => new EstatisticaCategoriaModel()
                {
                    Label = (x.Key.TipoAssociacao == TipoAssociacaoE.Associado
                        ? associados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Associado"
                        : nassociados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Não Associado"),
                    Valor1 = x.Where(y => y.c.Pagamento != null && y.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Boleto && y.c.StatusCobranca == StatusCobrancaE.Quitada)
                        .Select(y => y.c.Pagamento.Recebivel.ValorPago).DefaultIfEmpty(new decimal(0)).Sum(),
                    Valor2 = x.Where(y => y.c.Pagamento != null && y.c.Pagamento.OpcaoPagamento == OpcaoPagamentoE.Cartao && y.c.StatusCobranca == StatusCobrancaE.Quitada)
                        .Select(y => y.c.Pagamento.Recebivel.ValorPago).DefaultIfEmpty(new decimal(0)).Sum(),
                }).ToList()
            };
            // Of the coupons issued, sponsored ones go in TotalAdimplentes and the rest in
            // TotalInadimplentes. There is no per-category breakdown here.
            ret.Cupons = new EstatisticaInAdimplenteModel()
            {
                Total = cupoms.Count(),
                TotalAdimplentes = cupoms.Count(x => x.Patrocinado),
                TotalInadimplentes = cupoms.Count(x => !x.Patrocinado),
            };
            // This is an inner join on the coupon code. Registrations without a matching coupon in
            // the filtered set are dropped, so both date windows apply.
            var cupomJoinIns = inscricoes.Join(cupoms, i => i.CodigoIdentificadorCupom, c => c.CodigoIdentificador, (i, c) => new { i, c });
            ret.CuponsUsados = new EstatisticaInAdimplenteModel()
            {
                Total = cupomJoinIns.Count(),
                TotalAdimplentes = cupomJoinIns.Count(x => x.c.Patrocinado),
                TotalInadimplentes = cupomJoinIns.Count(x => !x.c.Patrocinado),
                Dados = cupomJoinIns
                .GroupBy(x => new { TipoAssociacao = x.i.TipoAssociacao, CategoriaAssociado = x.i.CategoriaAssociado })
                .Select(x => new EstatisticaCategoriaModel()
                {
                    Label = (x.Key.TipoAssociacao == TipoAssociacaoE.Associado
                        ? associados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Associado"
                        : nassociados.FirstOrDefault(y => y.Id == x.Key.CategoriaAssociado).Tipo + " - Não Associado"),
                    Valor1 = x.Count(a => a.c.Patrocinado),
                    Valor2 = x.Count(a => !a.c.Patrocinado),
                }).OrderBy(x => x.Label).ToList()
            };
            #endregion

            // Restores change detection on the shared context before returning, so later work on
            // the same unit tracks edits again.
            unit.GetContext().Configuration.AutoDetectChangesEnabled = true;
            return ret;
        }
    }
}
