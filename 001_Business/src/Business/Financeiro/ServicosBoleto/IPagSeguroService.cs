/*
 * Builds a boleto object from a charge, payment, sandbox flag and hash.
 */
using Data.Entities.Financeiro;

namespace Business.Financeiro.ServicosBoleto
{
    public interface IPagSeguroService
    {
        IPagSeguroBoleto GerarBoleto(Cobranca cobranca, Boleto pagamento, bool isSandBox, string hash);
    }
}
