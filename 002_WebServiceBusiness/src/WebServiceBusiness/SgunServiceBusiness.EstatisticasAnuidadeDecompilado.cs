/*
 * Builds one annuity statistics report from repositories reached through a unit of work, using the
 * Id and period bounds of the surrounding model. Annuities generated for that Id are left-joined
 * to each user's open membership, and the result is counted as paid, pending or unpaid, both per
 * membership type and per regional. Charge amounts still to be received and amounts already paid
 * are summed by payment option, and users added in the period are counted by regional. Every
 * figure is a separate query run when its Count, Sum or ToList is reached. The method also changes
 * model.PeriodoAte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business;
using Business.Repositories;
using Data.Entities;
using Data.Entities.Anuidade;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using SgunModels.Reports;
using StatusCobranca = Data.Entities.Financeiro.StatusCobranca;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        private sealed partial class px
        {
            /// <summary>
            /// Fills each section of the returned model in turn. The regional sections reuse
            /// queries and totals built earlier in the method, so those earlier steps must come
            /// first.
            /// </summary>
            internal EstatisticasAnuidadeModel bwm(UnitOfWork unit)
            {
                RepAnuidadeGerada repAnuidadeGerada = unit.GetRepAnuidadeGerada();
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepRegional repRegional = unit.GetRepRegional();
                EstatisticasAnuidadeModel estatisticasAnuidadeModel = new EstatisticasAnuidadeModel();
                // The base set holds only active annuities for model.Id that have an active
                // charge. Every later charge figure starts from this query.
                IQueryable<AnuidadeGerada> anuidadesGeradas = repAnuidadeGerada.Where(x => x.AnuidadeId == model.Id && !x.Inativa && x.Cobranca != null && !x.Cobranca.Inativa);
                // DateTime.MinValue means no lower bound, so the filter is skipped.
                if (model.PeriodoDe != DateTime.MinValue)
                {
                    anuidadesGeradas = anuidadesGeradas.Where(x => x.Cobranca.DataAtualizacao >= model.PeriodoDe);
                }

                if (model.PeriodoAte != DateTime.MinValue)
                {
                    // Writes back to model.PeriodoAte, so the later user filter and any further
                    // read of the model see the bound one day later. With an end of day 10 at
                    // 00:00, the bound becomes day 11 at 00:00, and a charge updated on day 10 at
                    // 15:00 passes the strict "<" test.
                    model.PeriodoAte = model.PeriodoAte.AddDays(1.0);
                    anuidadesGeradas = anuidadesGeradas.Where(x => x.Cobranca.DataAtualizacao < model.PeriodoAte);
                }

                IQueryable<Usuario> usuariosAssociados;
                // When a start date is set and its month is not January, memberships with
                // AssociadoId 7 are left out. Otherwise every open membership counts.
                if (model.PeriodoDe != DateTime.MinValue && model.PeriodoDe.Month != 1)
                {
                    usuariosAssociados = repUsuario.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null && y.AssociadoId != 7));
                }
                else
                {
                    usuariosAssociados = repUsuario.Where(x => x.RelUsuarioAssociado.Any(y => y.DataFim == null));
                }

                // Takes each user's first membership with no DataFim as the row for that user.
                IQueryable<RelUsuarioAssociado> associados = usuariosAssociados.Select(x => x.RelUsuarioAssociado.FirstOrDefault(b => b.DataFim == null));
                // Acts as a left join: each membership is paired with the user's first matching
                // annuity, or with null when the user has none in the filtered set.
                var associadosAnuidades = associados.GroupJoin(anuidadesGeradas, u => u.UsuarioId, a => a.UsuarioId, (u, a) => new { u, a = a.FirstOrDefault() });

                EstatisticaInAdimplenteModel estatisticaAssociados = new EstatisticaInAdimplenteModel();
                estatisticaAssociados.Total = associadosAnuidades.Count();
                // A row counts as adimplente when AssociadoId is 7. It also counts when its charge
                // is Baixado and either AssociadoId is 1 or the row is validated.
                estatisticaAssociados.TotalAdimplentes = associadosAnuidades.Count(a => a.u.AssociadoId == 7 || (a.a != null && a.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.u.AssociadoId == 1 || a.u.ValidacaoGarnezo == ValidacaoGarnezo.Validado)));
                // Pendente means the charge is Baixado, but AssociadoId is neither 1 nor 7 and the
                // row is not validated. Every such row also meets the inadimplente test below, so
                // pending rows are a subset of unpaid ones.
                estatisticaAssociados.TotalPendentes = associadosAnuidades.Count(a => a.a != null && a.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.u.AssociadoId != 1 && a.u.AssociadoId != 7 && a.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado));
                // This test is the negation of the adimplente test, with null validation handled
                // explicitly. For each row it is therefore true exactly when the adimplente test
                // is false, so TotalAdimplentes plus TotalInadimplentes equals Total.
                estatisticaAssociados.TotalInadimplentes = associadosAnuidades.Count(a => a.u.AssociadoId != 7 && (a.a == null || a.a.Cobranca.StatusCobranca != StatusCobranca.Baixado || (a.u.AssociadoId != 1 && (a.u.ValidacaoGarnezo == null || a.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado))));
                // Repeats the same three tests per membership type: Valor1 is adimplente, Valor2
                // inadimplente and Valor3 pendente. Rows are ordered by the type label.
                estatisticaAssociados.Dados = associadosAnuidades.GroupBy(a => a.u.Associado).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key.Tipo,
                    Valor1 = x.Count(a => a.u.AssociadoId == 7 || (a.a != null && a.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.u.AssociadoId == 1 || a.u.ValidacaoGarnezo == ValidacaoGarnezo.Validado))),
                    Valor2 = x.Count(a => a.u.AssociadoId != 7 && (a.a == null || a.a.Cobranca.StatusCobranca != StatusCobranca.Baixado || (a.u.AssociadoId != 1 && (a.u.ValidacaoGarnezo == null || a.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado)))),
                    Valor3 = x.Count(a => a.a != null && a.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.u.AssociadoId != 1 && a.u.AssociadoId != 7 && a.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado))
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.Associados = estatisticaAssociados;
                // The non-associate section is always returned with no totals and an empty list.
                estatisticasAnuidadeModel.NaoAssociados = new EstatisticaInAdimplenteModel
                {
                    Dados = new List<EstatisticaCategoriaModel>()
                };

                var anuidadesPagamentos = associadosAnuidades.Select(x => new { x.a, x.u, p = x.a != null ? x.a.Cobranca.Pagamento : null });
                // Charges that are CobrancaEnviada or Vencido count as still to be received.
                // Baixado charges count as received.
                var aReceber = anuidadesPagamentos.Where(x => x.a.Cobranca.StatusCobranca == StatusCobranca.CobrancaEnviada || x.a.Cobranca.StatusCobranca == StatusCobranca.Vencido);
                var recebidas = anuidadesPagamentos.Where(x => x.a.Cobranca.StatusCobranca == StatusCobranca.Baixado);

                EstatisticaFormaPagamentoModel receber = new EstatisticaFormaPagamentoModel();
                // DefaultIfEmpty(0m) makes the sum 0 when no charge matches. Total also includes
                // charges without a Pagamento, while the boleto and card totals need one. For
                // example, 100 by boleto, 50 by card and 30 with no payment give a Total of 180
                // but 100 and 50 by option.
                receber.Total = aReceber.Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum();
                receber.TotalBoleto = aReceber.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum();
                receber.TotalCartao = aReceber.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum();
                // Per membership type, Valor1 is the boleto amount and Valor2 the card amount.
                receber.Dados = aReceber.GroupBy(a => a.u.Associado).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key.Tipo + " - Associado",
                    Valor1 = x.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum(),
                    Valor2 = x.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum()
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.Receber = receber;

                EstatisticaFormaPagamentoModel recebido = new EstatisticaFormaPagamentoModel();
                // Received amounts are summed from Recebivel.ValorPago, while amounts to receive
                // use the charge's ValorLiquido.
                recebido.Total = recebidas.Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum();
                recebido.TotalBoleto = recebidas.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum();
                recebido.TotalCartao = recebidas.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum();
                recebido.Dados = recebidas.GroupBy(a => a.u.Associado).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key.Tipo + " - Associado",
                    Valor1 = x.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum(),
                    Valor2 = x.Where(y => y.p != null && y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum()
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.Recebido = recebido;

                // Users are counted here by their own DataInclusao, not by charge dates. The upper
                // bound is the value already moved forward one day above.
                IQueryable<Usuario> usuarios = repUsuario.Where(x => !x.IsDeleted);
                if (model.PeriodoDe != DateTime.MinValue)
                {
                    usuarios = usuarios.Where(x => x.DataInclusao >= model.PeriodoDe);
                }

                if (model.PeriodoAte != DateTime.MinValue)
                {
                    usuarios = usuarios.Where(x => x.DataInclusao < model.PeriodoAte);
                }

                // Flattens the cities of every regional into one list, so a city name listed under
                // more than one regional appears more than once.
                IQueryable<CidadeRegional> cidades = repRegional.GetAll().SelectMany(x => x.Cidades);
                var usuariosEnderecos = usuarios.Select(u => new { u, e = u.Enderecos.FirstOrDefault(z => z.Tipo == "Residencial") });
                // Matches users to regionals by city name. A user with no residential address is
                // treated as living in "São Paulo". A city with no regional match is labelled
                // "Grande São Paulo". When several regionals list the city, the first match's
                // description is used.
                var usuariosRegionais = usuariosEnderecos.GroupJoin(cidades, u => u.e == null ? "São Paulo" : u.e.Cidade, c => c.Cidade, (e, c) => new { e = e.u, c = c.Any() ? c.FirstOrDefault().Regional.Descricao : "Grande São Paulo" });

                EstatisticaUsuariosModel estatisticaUsuarios = new EstatisticaUsuariosModel();
                estatisticaUsuarios.Total = usuariosRegionais.Count();
                // A user with open rows in both relations counts in both TotalAssociados and
                // TotalNaoAssociados. Total counts every user in the period, including those with
                // neither relation.
                estatisticaUsuarios.TotalAssociados = usuariosRegionais.Count(x => x.e.RelUsuarioAssociado.Any(a => a.DataFim == null));
                estatisticaUsuarios.TotalNaoAssociados = usuariosRegionais.Count(x => x.e.RelUsuarioNaoAssociado.Any(a => a.DataFim == null));
                estatisticaUsuarios.Dados = usuariosRegionais.GroupBy(x => x.c).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key,
                    Valor1 = x.Count(y => y.e.RelUsuarioAssociado.Any(a => a.DataFim == null)),
                    Valor2 = x.Count(y => y.e.RelUsuarioNaoAssociado.Any(a => a.DataFim == null))
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.Usuarios = estatisticaUsuarios;

                // Starts again from the filtered annuities, not from the membership join, so these
                // regional sums are not limited to users with an open membership.
                var anuidadesEnderecos = anuidadesGeradas.Select(a => new { a, e = a.Usuario.Enderecos.FirstOrDefault(z => z.Tipo == "Residencial") });

                var aReceberEnderecos = anuidadesEnderecos.Where(x => x.a.Cobranca.StatusCobranca == StatusCobranca.CobrancaEnviada || x.a.Cobranca.StatusCobranca == StatusCobranca.Vencido);
                // Unlike the user join above, a missing residential address gets no "São Paulo"
                // default here. The first city with the same name is taken, and when none matches
                // the row falls into "Grande São Paulo".
                var aReceberCidades = aReceberEnderecos.Select(x => new { x.a, c = cidades.FirstOrDefault(y => y.Cidade == x.e.Cidade) });
                var aReceberRegionais = aReceberCidades.Select(x => new { x.a, p = x.a.Cobranca.Pagamento, c = x.c != null ? x.c.Regional.Descricao : "Grande São Paulo" });

                var recebidasEnderecos = anuidadesEnderecos.Where(x => x.a.Cobranca.StatusCobranca == StatusCobranca.Baixado);
                var recebidasCidades = recebidasEnderecos.Select(x => new { x.a, c = cidades.FirstOrDefault(y => y.Cidade == x.e.Cidade) });
                var recebidasRegionais = recebidasCidades.Select(x => new { x.a, p = x.a.Cobranca.Pagamento, c = x.c != null ? x.c.Regional.Descricao : "Grande São Paulo" });

                EstatisticaFormaPagamentoModel receberByRegional = new EstatisticaFormaPagamentoModel();
                // The totals are copied from the by-type section, while Dados comes from a
                // different base set. The regional amounts are therefore not guaranteed to add up
                // to these totals.
                receberByRegional.Total = estatisticasAnuidadeModel.Receber.Total;
                receberByRegional.TotalBoleto = estatisticasAnuidadeModel.Receber.TotalBoleto;
                receberByRegional.TotalCartao = estatisticasAnuidadeModel.Receber.TotalCartao;
                receberByRegional.Dados = aReceberRegionais.GroupBy(x => x.c).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key,
                    Valor1 = x.Where(y => y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum(),
                    Valor2 = x.Where(y => y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.a.Cobranca.ValorLiquido).DefaultIfEmpty(0m).Sum()
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.ReceberByRegional = receberByRegional;

                EstatisticaFormaPagamentoModel recebidoByRegional = new EstatisticaFormaPagamentoModel();
                // Follows the same pattern as above: totals are copied from Recebido, and the
                // per-regional amounts use ValorPago from the charges' own regional.
                recebidoByRegional.Total = estatisticasAnuidadeModel.Recebido.Total;
                recebidoByRegional.TotalBoleto = estatisticasAnuidadeModel.Recebido.TotalBoleto;
                recebidoByRegional.TotalCartao = estatisticasAnuidadeModel.Recebido.TotalCartao;
                recebidoByRegional.Dados = recebidasRegionais.GroupBy(x => x.c).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key,
                    Valor1 = x.Where(y => y.p.OpcaoPagamento == OpcaoPagamento.Boleto).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum(),
                    Valor2 = x.Where(y => y.p.OpcaoPagamento == OpcaoPagamento.Cartao).Select(y => y.p.Recebivel.ValorPago).DefaultIfEmpty(0m).Sum()
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.RecebidoByRegional = recebidoByRegional;

                // Finds each row's residential address by searching the associated users for one
                // with a membership whose UsuarioId matches the row. It then takes the first
                // residential address among that user's addresses.
                var associadosEnderecos = associadosAnuidades.Select(x => new { x, e = usuariosAssociados.Where(us => us.RelUsuarioAssociado.Any(r => r.UsuarioId == x.u.UsuarioId)).SelectMany(us => us.Enderecos).FirstOrDefault(z => z.Tipo == "Residencial") });
                // Uses the same city fallbacks as the user join: "São Paulo" when no address is
                // found and "Grande São Paulo" when the city has no regional.
                var associadosRegionais = associadosEnderecos.GroupJoin(cidades, u => u.e == null ? "São Paulo" : u.e.Cidade, c => c.Cidade, (e, c) => new { e = e.x, c = c.Any() ? c.FirstOrDefault().Regional.Descricao : "Grande São Paulo" });

                EstatisticaInAdimplenteModel associadosByRegional = new EstatisticaInAdimplenteModel();
                associadosByRegional.Total = estatisticasAnuidadeModel.Associados.Total;
                associadosByRegional.TotalAdimplentes = estatisticasAnuidadeModel.Associados.TotalAdimplentes;
                associadosByRegional.TotalPendentes = estatisticasAnuidadeModel.Associados.TotalPendentes;
                associadosByRegional.TotalInadimplentes = estatisticasAnuidadeModel.Associados.TotalInadimplentes;
                // Applies the three status tests again, grouped by regional. Valor1 is adimplente,
                // Valor2 inadimplente and Valor3 pendente, and the totals are copied from the
                // by-type section.
                associadosByRegional.Dados = associadosRegionais.GroupBy(x => x.c).Select(x => new EstatisticaCategoriaModel
                {
                    Label = x.Key,
                    Valor1 = x.Count(a => a.e.u.AssociadoId == 7 || (a.e.a != null && a.e.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.e.u.AssociadoId == 1 || a.e.u.ValidacaoGarnezo == ValidacaoGarnezo.Validado))),
                    Valor2 = x.Count(a => a.e.u.AssociadoId != 7 && (a.e.a == null || a.e.a.Cobranca.StatusCobranca != StatusCobranca.Baixado || (a.e.u.AssociadoId != 1 && (a.e.u.ValidacaoGarnezo == null || a.e.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado)))),
                    Valor3 = x.Count(a => a.e.a != null && a.e.a.Cobranca.StatusCobranca == StatusCobranca.Baixado && (a.e.u.AssociadoId != 1 && a.e.u.AssociadoId != 7 && a.e.u.ValidacaoGarnezo != ValidacaoGarnezo.Validado))
                }).OrderBy(x => x.Label).ToList();
                estatisticasAnuidadeModel.AssociadosByRegional = associadosByRegional;
                return estatisticasAnuidadeModel;
            }
        }
    }
}
