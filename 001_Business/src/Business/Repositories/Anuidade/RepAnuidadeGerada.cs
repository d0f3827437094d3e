/*
 * Loads, filters and updates generated annual-fee records through the generic repository base. A
 * static extension class supplies composable IQueryable filters (year, regional, category,
 * document status, billing address, transfer flag, text search), and GetListAnuidadeGeradaByFilter
 * and GetAllByPendencia chain them together. The query methods return deferred IQueryable results,
 * so every chained filter becomes part of one database query that runs only when enumerated.
 * SqlFunctions.PatIndex ties the search to Entity Framework's SQL Server provider. IsInvalid
 * copies validation messages into UError.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Financeiro;
using Data.Entities.Anuidade;
using Data.Entities.Global;
using TNValidate;

namespace Business
{
    public class RepAnuidadeGerada : GenericRepository<AnuidadeGerada>
    {
        /// <summary>
        /// Created once per repository and reused by every IsInvalid call.
        /// </summary>
        private Validator Validator;

        public RepAnuidadeGerada(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public AnuidadeGerada GetAnuidadeGeradaById(int id)
        {
            // The Include paths eager-load the user, the fee and both beneficiary collections.
            // Single throws when no record, or more than one, has this id.
            IQueryable<AnuidadeGerada> query = base.Include("Usuario", "Anuidade", "BeneficiariosBoletoAnuidade.BeneficiarioBoleto", "BeneficiariosCartaoAnuidade.BeneficiarioCartao");
            return query.Single(x => x.Id == id);
        }

        public AnuidadeGerada GetAnuidadeGeradaByTokenCobranca(string token)
        {
            // A null stored token is coalesced to an empty string, and both sides are lowered, so
            // the match is case-insensitive. The token argument itself must not be null, because
            // token.ToLower() is evaluated.
            return Single(x => (x.TokenCobranca ?? "").ToLower() == token.ToLower());
        }
        public AnuidadeGerada GetAnuidadeGeradaByCobrancaId(int cobrancaId)
        {
            return Single(x => x.CobrancaId.Value == cobrancaId);
        }

        public bool IncluiRepasseFebrasgoXml(List<AnuidadeGerada> anuidadesGeradas, int repasseFebrasgoXmlId)
        {
            Boolean retorno = true;

            try
            {
                // Each item only gets the batch id and is marked for update. The single
                // SaveChanges afterwards writes them all together.
                foreach (AnuidadeGerada item in anuidadesGeradas)
                {
                    item.RepasseFebrasgoXmlId = repasseFebrasgoXmlId;
                    Update(item);
                }
                base.SaveChanges();
            }
            catch (Exception)
            {
                // Any exception is swallowed, and the caller sees only false.
                retorno = false;
            }

            return retorno;
        }

        public IQueryable<AnuidadeGerada> GetListAnuidadeGeradaByUsuarioId(int usuarioId)
        {
            return Where(x => x.UsuarioId == usuarioId);
        }

        public IQueryable<AnuidadeGerada> GetListAnuidadeGeradaByAnuidadeId(int anuidadeId, bool geradaEmLote = true)
        {
            // Because geradaEmLote defaults to true, callers get only batch-generated rows unless
            // they pass false.
            return Where(x => x.AnuidadeId == anuidadeId && x.GeradaEmLote == geradaEmLote);
        }

        public IQueryable<AnuidadeGerada> GetListAnuidadeGeradaByFilter(
            bool repasse,
            int ano,
            int regionalId,
            int categoriaAssociado,
            string cpfCnpj,
            bool? repasseFebrasgo = null,
            bool? comRecebiveis = null)
        {
            // These navigation paths are eager-loaded for callers. The filters below narrow the
            // same query.
            var query = base.Include("RepasseFebrasgoXml", "Anuidade.AnuidadeCategoriaPrazos",
                "Usuario.RelUsuarioNaoAssociado", 
                "Usuario.RelUsuarioAssociado", "Cobranca.Pagamento.Recebivel");

            // The document check is applied only for transfer listings.
            if (repasse) { 
                query = query.WithDocumentOk();
            }

            // Each extension skips its filter for a "no filter" value: a year outside 1901–9998, a
            // regional or category of zero or less, a null flag, or an empty search term. For
            // example, ano = 0 keeps every year.
            query = query.FromYear(ano)
                    .ByRegional(regionalId)
                    .ByCategoriaAssociado(categoriaAssociado)
                    .WithRepasse(repasseFebrasgo)
                    .Search(cpfCnpj);

            // true keeps records whose payment has a receivable, false keeps those without one,
            // and null keeps both.
            if (comRecebiveis != null)
                query = query.Where(x => (x.Cobranca.Pagamento.Recebivel != null) == comRecebiveis.Value);

            return query;
        }

        public IQueryable<AnuidadeGerada> GetListAnuidadeGeradaToRepasseByFilter(
            bool repasse,
            int ano,
            int regionalId,
            int categoriaAssociado,
            string cpfCnpj,
            bool? repasseFebrasgo = null,
            bool? comRecebiveis = null)
        {
            // Same filters as above, minus records whose ProcessandoRepasseFebrasgo flag is set,
            // so a record already being processed is not picked again.
            return GetListAnuidadeGeradaByFilter(repasse, ano, regionalId, categoriaAssociado, cpfCnpj, repasseFebrasgo, comRecebiveis)
                .Where(x => !x.ProcessandoRepasseFebrasgo);
        }

        public IQueryable<AnuidadeGerada> GetListAnuidadeGeradaComPendenciaRepasseFebrasgo()
        {
            return Where(x => x.RepasseFebrasgo == false);
        }

        /// <summary>
        /// Recupaera a categoria do usuário de referência (RUA ou RUN).
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="categoriaUser"></param>
        /// <param name="tipoAssociacao"></param>
        public void PopulaCategoriaAssociacao(Usuario usuario, ref int categoriaUser, ref TipoAssociacao tipoAssociacao)
        {
            // Both blocks run in order. If the user has an open associate relation and an open
            // non-associate relation (DataFim null), the non-associate values win because they are
            // assigned last. With no open relation, both ref arguments keep their incoming values.
            // Both collections must be non-null.
            if (usuario.RelUsuarioAssociado.Count > 0)
            {
                RelUsuarioAssociado relUsuarioAssociado = usuario.RelUsuarioAssociado.FirstOrDefault(p=> p.DataFim == null);

                if (relUsuarioAssociado != null)
                {
                    categoriaUser = relUsuarioAssociado.AssociadoId;
                    tipoAssociacao = TipoAssociacao.RQE;
                }
            }

            if (usuario.RelUsuarioNaoAssociado.Count > 0)
            {
                RelUsuarioNaoAssociado relUsuarioNaoAssociado = usuario.RelUsuarioNaoAssociado.FirstOrDefault(p => p.DataFim == null);

                if (relUsuarioNaoAssociado != null)
                {
                    categoriaUser = relUsuarioNaoAssociado.NaoAssociadoId;
                    tipoAssociacao = TipoAssociacao.RQENaoSocio;
                }
            }
        }

        public override bool IsInvalid(AnuidadeGerada pEntity)
        {
            // Both ids must be positive. Validator messages are copied into UError, and the result
            // is read from UError, not from Validator.
            Validator.That(pEntity.UsuarioId, "UsuarioId")
                .IsGreaterThan(0);

            Validator.That(pEntity.AnuidadeId, "AnuidadeId")
                .IsGreaterThan(0);

            if (Validator.HasErrors())
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));

            return UError.HasErrors();
        }

        public IQueryable<AnuidadeGerada> GetAllByPendencia(AnuidadeRepassePendencia? pendencia)
        {
            var query = GetAll();

            // SemPendencia needs both a valid address and acceptable documents. A null pendencia,
            // or any other value, returns all records unfiltered.
            if (pendencia == AnuidadeRepassePendencia.SemPendencia)
                query = query.WithValidAddress().WithDocumentOk();
            else if (pendencia == AnuidadeRepassePendencia.EnderecoInvalido)
                query = query.WithInvalidAddress();
            else if (pendencia == AnuidadeRepassePendencia.ProblemaDocumentacao)
                query = query.WithDocumentPending();

            return query;
        }

        public IQueryable<AnuidadeGerada> ByLoginUsuario(string login, int anoInicial, int anoFinal)
        {
            // The year range is inclusive on both ends, and the login must match exactly.
            return Where(x => x.Usuario.Login == login && x.Anuidade.AnoAnuidade >= anoInicial && x.Anuidade.AnoAnuidade <= anoFinal);
        }
    }

    /// <summary>
    /// Extension filters, each returning a new query and leaving its input unchanged, so they can
    /// be chained in any order.
    /// </summary>
    public static class AnuidadeGeradaQuery
    {
        public static IQueryable<AnuidadeGerada> Search(this IQueryable<AnuidadeGerada> query, string term)
        {
            // A null or empty term returns the query untouched.
            if (!string.IsNullOrEmpty(term))
            {
                IQueryable<AnuidadeGerada> filter = query;
                if (!String.IsNullOrEmpty(term))
                {
                    var pesquisa = term.PrepareSearch(true);
                    // The whole prepared term is first matched as a PATINDEX pattern against login
                    // or name.
                    filter = query.Where(x => SqlFunctions.PatIndex(pesquisa, x.Usuario.Login) > 0 ||
                         SqlFunctions.PatIndex(pesquisa, x.Usuario.Nome) > 0);

                    // For a multi-word term such as "Ana Souza", each word is prepared on its own.
                    // Rows not already matched (Except) in which every word appears in login or
                    // name are appended with Concat, so no row is added twice.
                    string[] parts = term.Split(' ');
                    if (parts.Length > 1)
                    {
                        parts = parts.Select(x => x.PrepareSearch(true)).ToArray();

                        filter = filter
                                    .Concat(query.Except(filter).Where(x =>
                                    parts.All(p => SqlFunctions.PatIndex(p, x.Usuario.Login) > 0 || SqlFunctions.PatIndex(p, x.Usuario.Nome) > 0)));
                    }
                }

                query = filter;
            }

            return query;
        }

        public static IQueryable<AnuidadeGerada> ByRegional(this IQueryable<AnuidadeGerada> query, int regionalId)
        {
            if (regionalId > 0)
                return query.Where(a => a.Usuario.UsuarioAnos.Any(x => x.Ano == a.Anuidade.AnoAnuidade && x.RegionalId == regionalId));

            return query;
        }

        public static IQueryable<AnuidadeGerada> FromYear(this IQueryable<AnuidadeGerada> query, int ano)
        {
            // Only years strictly between 1900 and 9999 filter. Any other value, including 0,
            // leaves the query unchanged.
            if (ano > 1900 && ano < 9999)
                return query.Where(x => x.Anuidade.AnoAnuidade == ano);

            return query;
        }

        public static IQueryable<AnuidadeGerada> WithDocumentOk(this IQueryable<AnuidadeGerada> query)
        {
            // For the fee's year, documents are acceptable when the associate category does not
            // require them or the validation is Aprovado.
            return query.Where(a => a.Usuario.UsuarioAnos.Any(x => x.Ano == a.Anuidade.AnoAnuidade &&
                                                                    (!x.RelUsuarioAssociado.Associado.RequerDocumento ||
                                                                     x.RelUsuarioAssociado.ValidacaoGarnezo == ValidacaoGarnezo.Aprovado)));
        }

        public static IQueryable<AnuidadeGerada> WithDocumentPending(this IQueryable<AnuidadeGerada> query)
        {
            // Pending means that, for the fee's year, the category requires documents and the
            // validation is anything other than Aprovado.
            return query.Where(a => a.Usuario.UsuarioAnos.Any(x => x.Ano == a.Anuidade.AnoAnuidade &&
                                                                x.RelUsuarioAssociado.Associado.RequerDocumento &&
                                                                x.RelUsuarioAssociado.ValidacaoGarnezo != ValidacaoGarnezo.Aprovado));
        }

        public static IQueryable<AnuidadeGerada> WithValidAddress(this IQueryable<AnuidadeGerada> query)
        {
            // Valid when the user is not flagged EnderecoInvalido, or when at least one billing
            // address has all six fields non-empty.
            return query.Where(a => !a.Usuario.EnderecoInvalido ||
                                    a.Usuario.Enderecos.Any(x => x.DeCobranca == true && (x.Bairro != "" && x.Cidade != ""
                                                                                    && x.Cep != "" && x.Estado != ""
                                                                                    && x.Logradouro != "" && x.Numero != "")));
        }

        public static IQueryable<AnuidadeGerada> WithInvalidAddress(this IQueryable<AnuidadeGerada> query)
        {
            // Invalid when the user is flagged, or when any billing address has at least one of
            // the six fields empty.
            return query.Where(a => a.Usuario.EnderecoInvalido ||
                                    a.Usuario.Enderecos.Any(x => x.DeCobranca == true && (x.Bairro == "" || x.Cidade == ""
                                                                                    || x.Cep == "" || x.Estado == ""
                                                                                    || x.Logradouro == "" || x.Numero == "")));
        }

        public static IQueryable<AnuidadeGerada> ByCategoriaAssociado(this IQueryable<AnuidadeGerada> query, int category)
        {
            // The category is read from the charge's UsuarioCobranca. Values of zero or less skip
            // the filter.
            if (category > 0)
                return query.Where(c => c.Cobranca.UsuarioCobranca.CategoriaAssociado == category);

            return query;
        }

        public static IQueryable<AnuidadeGerada> WithRepasse(this IQueryable<AnuidadeGerada> query, bool? repasse)
        {
            // A null value keeps records with either flag value.
            if (repasse != null)
                query = query.Where(x => x.RepasseFebrasgo == repasse);

            return query;
        }

        public static IQueryable<AnuidadeGerada> OnlyFinalizadas(this IQueryable<AnuidadeGerada> query)
        {
            // Keeps only records whose charge status is Finalizada.
            return query.Where(x => x.Cobranca.StatusCobranca == Data.Entities.Financeiro.StatusCobranca.Finalizada);
        }

        public static IQueryable<AnuidadeGerada> OnlyPendentes(this IQueryable<AnuidadeGerada> query)
        {
            // Keeps records whose charge status is anything other than Finalizada.
            return query.Where(x => x.Cobranca.StatusCobranca != Data.Entities.Financeiro.StatusCobranca.Finalizada);
        }
    }
}
