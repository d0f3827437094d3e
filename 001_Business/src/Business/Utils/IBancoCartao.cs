/*
 * Same shape as IPagSeguroCartao but with no sandbox or hash arguments, and Validate still takes
 * every card field as a string.
 */
using Data.Entities.Financeiro;
using Data.Entities.Global;

namespace Business.Utils
{
    public interface IBancoCartao
    {
        string Pagar(Cobranca cobranca, string codSeguranca, BeneficiarioCartao beneficiarioCartao, CedenteCartao cedenteCartao, decimal valorAReceber);

        bool Validate(string validarAno, string validarMes, string bandeira, string cartao, string valor);
    }
}
