/*
 * Narrows payment-related queries to rows backed by card or bank-slip records that match a
 * caller's predicate. Each overload first keeps rows whose payment option fits the method, then
 * inner-joins them with a repository built on the given context and keeps only the outer rows. The
 * two Cobranca overloads also require an active payment. Results stay composable queries, and
 * nothing executes until they are enumerated.
 */
using Data;
using Data.Entities.Financeiro;
using System.Linq;
using System.Linq.Expressions;

namespace Business.Utils
{
    public static class PagamentoExtensions
    {
        /// <summary>
        /// Card options accepted here are credit, debit and recurring credit; a Recebivel with any
        /// other option is dropped before the join.
        /// </summary>
        public static IQueryable<Data.Entities.Financeiro.Recebivel> Cartao(this IQueryable<Data.Entities.Financeiro.Recebivel> pagamentos, SgunEntities context, Expression<System.Func<Cartao, bool>> exp)
        {
            RepCartao rep = new RepCartao((SgunEntities)context);
            // Because this is an inner join, a receivable with no matching card record disappears,
            // and one matched by two card records appears twice.
            return from r in pagamentos.Where(r => r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_CREDITO || r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_DEBITO || r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_CREDITO_RECORRENTE)
                   join c in rep.Where(exp) on r.Pagamento.Id equals c.Cobranca.Id select r;
        }

        public static IQueryable<Data.Entities.Financeiro.Recebivel> Boleto(this IQueryable<Data.Entities.Financeiro.Recebivel> pagamentos, SgunEntities context, Expression<System.Func<Boleto, bool>> exp)
        {
            RepBoleto rep = new RepBoleto((SgunEntities)context);
            return from r in pagamentos.Where(r => r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.BOLETO_BANCARIO)
                   join c in rep.Where(exp) on r.Pagamento.Id equals c.Cobranca.Id select r;
        }

        /// <summary>
        /// Unlike the Recebivel and Cobranca overloads, only the plain credit option passes the
        /// filter here, so debit and recurring payments are excluded.
        /// </summary>
        public static IQueryable<Data.Entities.Financeiro.Pagamento> Cartao(this IQueryable<Data.Entities.Financeiro.Pagamento> pagamentos, SgunEntities context, Expression<System.Func<Cartao, bool>> exp)
        {
            RepCartao rep = new RepCartao((SgunEntities)context);
            return from r in pagamentos.Where(r => r.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_CREDITO)
                   join c in rep.Where(exp) on r.Id equals c.Cobranca.Id select r;
        }

        public static IQueryable<Data.Entities.Financeiro.Pagamento> Boleto(this IQueryable<Data.Entities.Financeiro.Pagamento> pagamentos, SgunEntities context, Expression<System.Func<Boleto, bool>> exp)
        {
            RepBoleto rep = new RepBoleto((SgunEntities)context);
            return from r in pagamentos.Where(r => r.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.BOLETO_BANCARIO)
                   join c in rep.Where(exp) on r.Id equals c.Cobranca.Id select r;
        }

        /// <summary>
        /// Debit is not accepted here, and an inactive payment excludes its charges even when a
        /// card record matches exp.
        /// </summary>
        public static IQueryable<Data.Entities.Financeiro.Cobranca> Cartao(this IQueryable<Data.Entities.Financeiro.Cobranca> pagamentos, SgunEntities context, Expression<System.Func<Cartao, bool>> exp)
        {
            RepCartao rep = new RepCartao((SgunEntities)context);
            return from r in pagamentos.Where(r => (r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_CREDITO || r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.CARTAO_CREDITO_RECORRENTE) && r.Pagamento.Ativo)
                   join c in rep.Where(exp) on r.Id equals c.Cobranca.Id select r;
        }

        /// <summary>
        /// Same shape as the card overload: the bank-slip option plus an active payment, then a
        /// join on the charge's own Id.
        /// </summary>
        public static IQueryable<Data.Entities.Financeiro.Cobranca> Boleto(this IQueryable<Data.Entities.Financeiro.Cobranca> cobrancas, SgunEntities context, Expression<System.Func<Boleto, bool>> exp)
        {
            RepBoleto rep = new RepBoleto((SgunEntities)context);
            return from r in cobrancas.Where(r => r.Pagamento.OpcaoPagamento == Data.Entities.Cliente.OpcaoPagamento.BOLETO_BANCARIO && r.Pagamento.Ativo)
                   join c in rep.Where(exp) on r.Id equals c.Cobranca.Id select r;
        }
    } 
}
