/*
 * A received payment notification: its code, status as StatusPagSeguro, receipt time, amount
 * received and discount.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class NotificacaoPagSeguro
    {
        public int Id { get; set; }
        public string NotificationCode { get; set; }
        public StatusPagSeguro TransactionStatus { get; set; }
        public DateTime DataRecebimento { get; set; }
        public decimal ValorRecebido { get; set; }
        public decimal ValorDesconto { get; set; }
    }
}
