/*
 * Exposes URL and CODIGO, and builds an IBancoBoleto from a charge and payment.
 */
using Data.Entities.Financeiro;

namespace Business.Utils
{
    public interface IBancoService
    {
        string URL { get; }

        string CODIGO { get; }

        IBancoBoleto GerarBoleto(Cobranca cobranca, Boleto pagamento);
    }
}
