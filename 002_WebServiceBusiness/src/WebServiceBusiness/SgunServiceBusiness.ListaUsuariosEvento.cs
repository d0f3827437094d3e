/*
 * Builds one summary row per user in the given query for a single event. Each user is left-joined
 * by login to their registration for that event, and the registration is left-joined by charge
 * token to its charge. Each row is then projected with badge name, membership type and category,
 * document approval, registration and annuity payment status, and residential city and state. The
 * composed query runs once, at the ToList call, and the method returns the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Global;

namespace WebServiceBusiness
{
    public partial class SgunServiceBusiness
    {
        /// <summary>
        /// The caller supplies the user query and the unit of work; the repositories are taken from
        /// that same unit, so all the joined sources come from it.
        /// </summary>
        public IEnumerable<object> BuildUserList(IQueryable<Usuario> query, UnitOfWork unit, int eventoId)
        {
            int EventoId = eventoId;
            RepEvento repEvento = unit.GetRepEvento();
            RepInscricao repInscricao = unit.GetRepInscricao();
            RepCobranca repCobranca = unit.GetRepCobranca();
            RepAnuidade repAnuidade = unit.GetRepAnuidade();
            // Non-member type ids that count as prescribers; any user with an active member link
            // is a prescriber regardless of this list.
            int[] naoAssociadoPrescritor = new int[] { (int)NaoAssociadoTipo.Estudante,
                (int)NaoAssociadoTipo.PosGraduando,
                (int)NaoAssociadoTipo.Autor,
                (int)NaoAssociadoTipo.Residente };

            // Member category ids whose annuity counts as paid with no payment record at all.
            int[] idIsentos = new int[] { (int)Categoria.Benemerito,
                    (int)Categoria.Emerito };

            // Year of the latest annuity for the current year; annuity payment also accepts the
            // clock's current year, so a payment matching either year counts.
            int currentYear = repAnuidade.GetLastAnuidadeByCurrentYear().AnoAnuidade;

            // Only registrations for this event are joined, while charges are not filtered here
            // and are matched solely by token.
            var reInscricao = repInscricao.Where(x => x.EventoId == EventoId);
            var cobrancaAll = repCobranca.GetAll();

            // Each GroupJoin followed by FirstOrDefault acts as a left join: a user with no
            // registration keeps a null inscricao and a null charge, and with several matches only
            // one is kept; InscricaoPaga is true only when a charge exists with status Pago.
            var users = query.GroupJoin(reInscricao, u => u.Login, i => i.UsuarioEvento.LoginUsuario, (user, i) => new { user, inscricao = i.FirstOrDefault() })
                .GroupJoin(cobrancaAll, u => u.inscricao.TokenCobranca, c => c.TokenCobranca, (cu, c) => new
                {
                    user = cu.user,
                    inscricao = cu.inscricao,
                    cob = c.FirstOrDefault()
                }).Select(x => new
                {
                    Id = x.user.Id,
                    Nome = x.user.Nome,
                    Login = x.user.Login,
                    NomeCracha = x.user.NomeCracha ?? x.user.Nome,
                    Associado = x.user.RelUsuarioAssociado.Where(y => y.DataFim == null).FirstOrDefault(),
                    NaoAssociado = x.user.RelUsuarioNaoAssociado.Where(y => y.DataFim == null).FirstOrDefault(),
                    Inscricao = x.inscricao,
                    InscricaoPaga = x.cob != null && x.cob.StatusCobranca == StatusCobranca.Pago,
                    Endereco = x.user.Enderecos.Where(y => y.Tipo == "Residencial").FirstOrDefault(),
                    Anuidades = x.user.Anuidades,
                    EventosLiberados = x.user.EventosLiberados,
                    Crm = x.user.Crm,
                    CrmUf = x.user.CrmUf

                }).Select(user => new
                {
                    Id = user.Id,
                    Nome = user.Nome,
                    NomeCracha = user.NomeCracha ?? user.Nome,
                    Cpf = user.Login,
                    Prescritor = user.Associado != null || naoAssociadoPrescritor.Contains(user.NaoAssociado.NaoAssociadoId),
                    Tipo = (user.Associado != null ? "Associado" : "Não Associado"),
                    TipoId = (user.Associado != null ? 1 : 2),
                    Categoria = (user.Associado != null ? user.Associado.Associado.Tipo : user.NaoAssociado.NaoAssociado.Tipo),
                    CategoriaId = (user.Associado != null ? user.Associado.Associado.Id : user.NaoAssociado.NaoAssociado.Id),
                    RequerDocumento = (user.Associado != null ? user.Associado.Associado.RequerDocumento : user.NaoAssociado.NaoAssociado.RequerDocumento),
                    DocumentacaoAprovada = user.Associado != null
                                            ? (!user.Associado.Associado.RequerDocumento || user.Associado.ValidacaoGarnezo == ValidacaoGarnezo.Validado)
                                            : (!user.NaoAssociado.NaoAssociado.RequerDocumento || user.NaoAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Validado),
                    InscricaoId = user.Inscricao == null ? 0 : user.Inscricao.Id,
                    InscricaoTokenCobranca = user.Inscricao == null ? "" : user.Inscricao.TokenCobranca.ToLower(),
                    AnuidadePaga = user.Associado != null
                                ? (bool?)(idIsentos.Contains(user.Associado.AssociadoId)
                                    || user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == currentYear && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null)
                                    || user.Anuidades.Any(x => x.Anuidade.AnoAnuidade == DateTime.Now.Year && x.Cobranca.Pagamento != null && x.Cobranca.Pagamento.Recebivel != null))
                                : (bool?)false,

                    Cidade = user.Endereco != null ? user.Endereco.Cidade : "",
                    Estado = user.Endereco != null ? user.Endereco.Estado : "",
                    Crm = user.Crm,
                    CrmUf = user.CrmUf
                }).ToList();
            // In each row, Associado and NaoAssociado are the links whose DataFim is null;
            // documents count as approved when the category needs none or the link is Validado;
            // non-members always get AnuidadePaga false, and rows with no registration get
            // InscricaoId 0 and an empty token.
            return users;
        }
    }
}
