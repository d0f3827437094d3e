/*
 * Card payment contract: Pagar charges a Cobranca using beneficiary and cedente card data and
 * returns a string, and Validate checks string card fields.
 */
using Data.Entities.Financeiro;
using Data.Entities.Global;

namespace Business.Financeiro.ServicosCartao
{
    public interface IPagSeguroCartao
    {
        string Pagar(Cobranca cobranca, string codSeguranca, bool isSandbox, string hash, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao, decimal valorAReceber);

        bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor);
    }
}
