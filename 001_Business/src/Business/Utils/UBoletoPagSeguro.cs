/*
 * Turns a charge and a boleto beneficiary into a PagSeguro boleto link. It wraps the beneficiary
 * in a new Boleto and passes it, with the sandbox flag and hash, to Pagseguro.GerarBoleto. It
 * returns an empty string when no boleto comes back or an exception is recorded in UError.
 */
using Business.Financeiro.ServicosBoleto;
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;

namespace Business.Utils
{
    public class UBoletoPagSeguro
    {
        public string GerarBoleto(Cobranca cobranca, BeneficiarioBoleto beneficiarioBoleto, bool isSandbox, string hash)
        {
            try
            {
                var pagamento = new Data.Entities.Financeiro.Boleto
                {
                    BeneficiarioBoleto = beneficiarioBoleto
                };
                var boleto = new Pagseguro().GerarBoleto(cobranca, pagamento, isSandbox, hash);
                return boleto != null ? boleto.GetLink() : string.Empty;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return string.Empty;
            }
        }
    }
}
