/*
 * Builds dashboard statistics: counts of non-deleted users, annual fees, events and registrations
 * in configured events, plus qualifying members per regional, both in total and cumulatively month
 * by month. Users are matched to a regional by their residential city. They are then filtered by
 * open association and by payment of the current year's charge. Grouping by regional name fixes
 * the order shared by the name, total and monthly arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Uol.PagSeguro.Constants;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Service;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using Uol.PagSeguro.Exception;
namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public SgunModels.Models.EstatisticasModel GetEstatisticas()
        {
            using (var unit = new Business.UnitOfWork())
            {
                var usuarioRepository = unit.GetRepUsuario();
                var anuidadeRepository = unit.GetRepAnuidade();
                var eventoRepository = unit.GetRepEvento();
                var inscricaoRepository = unit.GetRepInscricao();

                // The setting is a comma-separated list of event ids. The query is lazy, so a
                // non-numeric entry throws only when the registration count below enumerates it.
                var ids = Business.Utils.UAppSettings.GetSetting("EventosCongressos")
                .Split(',').Select(x => Convert.ToInt32(x));

                var ano = DateTime.Now.Year;

                // For each non-deleted user, takes the association with no end date, the
                // residential city, and the non-deleted charge for this year's annuity.
                var associados = usuarioRepository.Where(x => !x.IsDeleted)
                    .Select(x => new
                    {
                        rel = x.RelUsuarioAssociado.FirstOrDefault(y => y.DataFim == null),
                        cid = x.Enderecos.FirstOrDefault(y => y.Tipo == "Residencial").Cidade,
                        cobranca = x.Anuidades.FirstOrDefault(y => y.Anuidade.AnoAnuidade == ano && y.Cobranca != null && y.Cobranca.IsDeleted == false).Cobranca
                    });
                var cidadeRegionalRepository = unit.GetRepCidadeRegional().GetAll();

                // Cities with no regional entry fall back to "Grande São Paulo". A user with no
                // open association gets AssociadoId 0 and is dropped. DataPagamento stays
                // DateTime.MinValue unless the charge is paid with a receivable. Association 7 is
                // kept even when unpaid, and 6 is always excluded.
                var results = associados.GroupJoin(cidadeRegionalRepository,
                    u => u.cid,
                    r => r.Cidade,
                    (u, r) => new { AssociadoId = u.rel != null ? u.rel.AssociadoId : 0, Regional = r.Any() ? r.FirstOrDefault().Regional.Descricao : "Grande São Paulo", ValidacaoGarnezo = u.rel != null ? (u.rel.ValidacaoGarnezo != null && (int?)u.rel.ValidacaoGarnezo == (int?)Data.Entities.Global.ValidacaoGarnezo.Sim) : false, StatusCobranca = u.cobranca != null ? u.cobranca.StatusCobranca : Data.Entities.Financeiro.StatusCobranca.Cancelado, ValorLiquido = u.cobranca != null ? u.cobranca.ValorLiquido : 0, DataPagamento = u.cobranca != null && (int)u.cobranca.StatusCobranca == (int)Data.Entities.Financeiro.StatusCobranca.Pago && u.cobranca.Pagamento != null && u.cobranca.Pagamento.Recebivel != null ? u.cobranca.Pagamento.Recebivel.DataPagamento : DateTime.MinValue })
                .Where(x => x.AssociadoId > 0 && x.AssociadoId != 6 && (x.AssociadoId == 7 || (int)x.StatusCobranca == (int)Data.Entities.Financeiro.StatusCobranca.Pago))
                .ToList();

                // Ordering by key here keeps the name, total and monthly arrays aligned index by
                // index.
                var regionais = results
                    .GroupBy(x => x.Regional)
                    .OrderBy(x => x.Key)
                    .ToList();
                var mensal = new List<int[]>();
                // Max throws if results is empty. If no row has a real payment date, MinValue
                // yields month 1.
                var lastMonth = results.Max(x => x.DataPagamento).Month;
                regionais.ForEach(reg => 
                {
                    List<int> by = new List<int>();
                    // Counts are cumulative. With lastMonth 3, entry 0 counts January payments and
                    // entry 2 counts through March. Rows holding MinValue (year 1) count in every
                    // month.
                    for(int m = 0; m < lastMonth; m++)
                    {
                        by.Add(reg.Where(x => x.DataPagamento.Month <= (m + 1) || x.DataPagamento.Year < ano).Count());
                    }
                    mensal.Add(by.ToArray());
                });

                return new SgunModels.Models.EstatisticasModel()
                {
                    QtdUsuarios = associados.Count(),
                    QtdAnuidades = anuidadeRepository.GetAll().Count(),
                    QtdEventos = eventoRepository.GetAll().Count(),
                    QtdInscritos = inscricaoRepository.Where(x => ids.Contains(x.EventoId)).Count(),
                    Regionais = regionais.Select(x => x.Key).OrderBy(x => x).ToArray(),
                    ValoresPorRegional = regionais.Select(x => x.Count()).ToArray(),
                    ValoresMensalPorRegional = mensal.ToArray()
                };
            }
        }
    }
}
