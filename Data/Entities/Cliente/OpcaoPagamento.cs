/*
 * Gives client-side names to the Financeiro payment options. The credit, debit and recurring card
 * constants all equal Cartao, so comparisons cannot tell them apart.
 */
using FinanceiroOpcaoPagamento = Data.Entities.Financeiro.OpcaoPagamento;

namespace Data.Entities.Cliente
{
    public static class OpcaoPagamento
    {
        public const FinanceiroOpcaoPagamento BOLETO_BANCARIO = FinanceiroOpcaoPagamento.Boleto;
        public const FinanceiroOpcaoPagamento CARTAO_CREDITO = FinanceiroOpcaoPagamento.Cartao;
        public const FinanceiroOpcaoPagamento CARTAO_DEBITO = FinanceiroOpcaoPagamento.Cartao;
        public const FinanceiroOpcaoPagamento CARTAO_CREDITO_RECORRENTE = FinanceiroOpcaoPagamento.Cartao;
    }
}
