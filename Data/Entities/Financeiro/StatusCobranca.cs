/*
 * Charge states with many alias names over six values: 1 open, 2 processing, 3 paid, 4 cancelled,
 * 5 Estornada and 6 Vencida.
 */
namespace Data.Entities.Financeiro
{
    public enum StatusCobranca
    {
        /// <summary>
        /// Aliases share values, so a switch can list only one name per value, and ToString on 3
        /// may return any of the eleven names equal to Paga.
        /// </summary>
        Aberta = 1,
        Aberto = Aberta,
        Aguardando = Aberta,
        AguardandoPagamento = Aberta,
        Pendente = Aberta,
        Processando = 2,
        Processamento = Processando,
        EmProcessamento = Processando,
        FormaPagotoSelecionada = Processando,
        CobrancaEnviada = Processando,
        Registrado = Processando,
        Paga = 3,
        Pago = Paga,
        Finalizada = Paga,
        Finalizado = Paga,
        Recebido = Paga,
        Confirmada = Paga,
        Confirmado = Paga,
        PagamentoConfirmado = Paga,
        Baixado = Paga,
        Aprovado = Paga,
        Regular = Paga,
        Cancelada = 4,
        Cancelado = Cancelada,
        CanceladoManual = Cancelada,
        Excluido = Cancelada,
        Estornada = 5,
        Vencida = 6,
        Vencido = Vencida
    }
}
