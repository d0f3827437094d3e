/*
 * Payment options stored as integers, with some names sharing a value.
 */
namespace Data.Entities.Financeiro
{
    public enum OpcaoPagamento
    {
        /// <summary>
        /// NaoDefinido and Nenhum are both 0, the default of an unset field, so they cannot be told
        /// apart.
        /// </summary>
        NaoDefinido = 0,
        Nenhum = 0,
        Boleto = 1,
        Cartao = 2,
        BoletoSantander = 3,
        CartaoCreditoItau = 4,
        WebCartao = 5,
        WebService = 6,
        MULTIPLA = 7,
        /// <summary>
        /// Alias of Boleto, value 1; Enum.Parse accepts either name but ToString may return either.
        /// </summary>
        BOLETO = Boleto,
        CartaoCredito = 9,
        CartaoDeCredito = 10,
        BoletoDeposito = 11,
        Cheque = 12,
        Dinheiro = 13,
        TransferenciaDeposito = 14,
        Transferencia = 15,
        Promissoria = 16,
        Cielo = 17
    }
}
