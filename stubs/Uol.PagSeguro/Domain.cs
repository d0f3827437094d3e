// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Domain): plain data types, no network.
using System;

namespace Uol.PagSeguro.Domain
{
    /// <summary>
    /// Only the sandbox flag is kept here, while the library's AccountCredentials also carries the
    /// account e-mail and token.
    /// </summary>
    public class AccountCredentials
    {
        public bool IsSandbox { get; set; }
    }

    public class Session
    {
        public string id { get; set; }
    }

    public class ServiceError
    {
        public ServiceError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class Transaction
    {
        public string Code { get; set; }
        public string Reference { get; set; }
        public string PaymentLink { get; set; }
        public int TransactionStatus { get; set; }
        public DateTime LastEventDate { get; set; }
        public decimal NetAmount { get; set; }
        public decimal DiscountAmount { get; set; }
    }
}
