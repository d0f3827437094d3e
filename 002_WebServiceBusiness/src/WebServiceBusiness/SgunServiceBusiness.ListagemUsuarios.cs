/*
 * Builds the paged user listing: it filters users via the repository, projects each into a compact
 * shape with the active associate and non-associate links and a paid flag, then turns that into
 * display labels for ListaUsuarioModel. The most recent annuity found for the current year drives
 * both the filter and the paid check. Both projections stay as one composed query that UDataTable
 * receives with the unit of work.
 */
using Data;
using Business;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System.Linq;
using Business.Utils;
using SgunModels.Models;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        public ListModel<ListaUsuarioModel> ListUsuario(ListModel<ListaUsuarioModel> model)
        {
            using (var unit = new UnitOfWork())
            {
                // The listing only reads data, so Entity Framework's automatic change detection is
                // switched off for this context.
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
                RepUsuario repUsuario = unit.GetRepUsuario();
                RepAnuidade repAnuidades = unit.GetRepAnuidade();
                // The annuity year found here is passed to the filter and reused below to decide
                // whether a user has paid.
                var lastAnnuity = repAnuidades.GetLastAnuidadeByCurrentYear();
                var query = repUsuario.GetQueryByFilter(model.Filtro.TipoAssociacao,
                                                        model.Filtro.CategoriaAssociacao,
                                                        model.Filtro.Regional,
                                                        model.Filtro.Busca,
                                                        lastAnnuity.AnoAnuidade
                                                        , model.Filtro.Inativo);

                
                // Only links whose DataFim is null count as active. AnuidadePaga is true when a
                // confirmed payment exists for either the annuity year above or the current
                // calendar year.
                var resultQuery = query.Select(u => new
                    {
                        Id = u.Id,
                        Nome = u.Nome,
                        Login = u.Login,
                        Rg = u.Rg,
                        DataNascimento = u.DataNascimento,
                        Sexo = u.Sexo == "M" ? "Masculino" : u.Sexo == "F" ? "Feminino" : "-------",
                        Associado = u.RelUsuarioAssociado.FirstOrDefault(x => x.DataFim == null),
                        NaoAssociado = u.RelUsuarioNaoAssociado.FirstOrDefault(x => x.DataFim == null),
                        AnuidadePaga = u.Anuidades.Any(x => x.Anuidade.AnoAnuidade == lastAnnuity.AnoAnuidade && x.Cobranca.StatusCobranca == StatusCobranca.PagamentoConfirmado) || u.Anuidades.Any(x => x.Anuidade.AnoAnuidade == System.DateTime.Now.Year && x.Cobranca.StatusCobranca == StatusCobranca.PagamentoConfirmado),
                        Atualizado = u.Atualizado,
                        IsInativo = u.IsInativo
                    });

                // TipoAssociacao reads "Sócio" only when an active associate link exists and the
                // annuity is paid. For an unpaid associate, AssociadoId 2–5 or 18–20 maps to
                // "Residente" and any other id, such as 6, to "Médico". Pendente is "Sim" when
                // either active link requires documents and its ValidacaoGarnezo is not Validado.
                // Inativo holds the payment label.
                var cb = resultQuery.Select(p => new ListaUsuarioModel()
                {
                    Id = (int)p.Id,
                    Nome = p.Nome,
                    Login = p.Login,
                    Rg = p.Rg,
                    DataNascimento = p.DataNascimento,
                    Sexo = p.Sexo,
                    TipoAssociacao = p.Associado != null && p.AnuidadePaga ? "Sócio" : "Não Sócio",
                    CategoriaAssociacao = p.Associado != null
                                          ? (p.AnuidadePaga
                                                           ? p.Associado.Associado.Tipo
                                                           : ((p.Associado.AssociadoId > 1 && p.Associado.AssociadoId < 6) || (p.Associado.AssociadoId > 17 && p.Associado.AssociadoId < 21)
                                                           ? "Residente"
                                                           : "Médico"))
                                          : p.NaoAssociado.NaoAssociado.Tipo,
                    Pendente = p.Associado != null && p.Associado.Associado.RequerDocumento && p.Associado.ValidacaoGarnezo != ValidacaoGarnezo.Validado ||
                        p.NaoAssociado != null && p.NaoAssociado.NaoAssociado.RequerDocumento && p.NaoAssociado.ValidacaoGarnezo != ValidacaoGarnezo.Validado ? "Sim" : "Não",
                    Atualizado = p.Atualizado,
                    Inativo = p.AnuidadePaga ? "Adimplente" : "Inadimplente"
                });

                var result = new UDataTable<ListaUsuarioModel, ListaUsuarioModel>(cb, 25).GetResultModel(model, unit, true);
                unit.GetContext().Configuration.AutoDetectChangesEnabled = false;
                return result;
            }
        }
    }
}
