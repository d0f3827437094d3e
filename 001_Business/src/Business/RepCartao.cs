/*
 * Repository for Cartao records that finds the active card of a charge, either by the charge's Id
 * or by its TokenCobranca.
 */
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Financeiro;

namespace Business
{
    public class RepCartao : GenericRepository<Cartao>
    {
        public RepCartao(SgunEntities context)
            : base(context)
        {

        }

        public Cartao GetCartaoByCobrancaId(int cobrancaId)
        {
            return First(x => x.Cobranca.Id == cobrancaId && x.Ativo);
        }

        public Cartao GetCartaoByCobrancaToken(string cobrancaToken)
        {
            return First(x => x.Cobranca.TokenCobranca == cobrancaToken && x.Ativo);
        }
    }
}
