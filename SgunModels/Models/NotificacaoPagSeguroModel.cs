/*
 * Ties a CobrancaId to a PagSeguro notification code, an integer status, a receipt date, and
 * decimal received and discount amounts.
 */
using System;

namespace SgunModels.Models
{
    public class NotificacaoPagSeguroModel
    {
        public int CobrancaId { get; set; }
        public string NotificationCode { get; set; }
        public int TransactionStatus { get; set; }
        public DateTime DataRecebimento { get; set; }
        public decimal ValorRecebido { get; set; }
        public decimal ValorDesconto { get; set; }
    }
}
