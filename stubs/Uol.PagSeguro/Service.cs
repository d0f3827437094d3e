// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Service): PagSeguro is not reached; every call answers "not authorised".
using System.Collections.Generic;
using System.Net;
using Uol.PagSeguro.Domain;
using Uol.PagSeguro.Domain.Direct;
using Uol.PagSeguro.Exception;

namespace Uol.PagSeguro.Service
{
    internal static class NaoAutorizado
    {
        /// <summary>
        /// Credentials and arguments are never read, so valid ones fail too. The real library sends
        /// them to PagSeguro and returns its answer.
        /// </summary>
        internal static PagSeguroServiceException Erro()
        {
            return new PagSeguroServiceException(HttpStatusCode.Unauthorized, new List<ServiceError>
            {
                new ServiceError("401", "PagSeguro indisponível neste ambiente: pagamento não autorizado.")
            });
        }
    }

    public static class SessionService
    {
        public static Session CreateSession(AccountCredentials credentials)
        {
            throw NaoAutorizado.Erro();
        }
    }

    public static class TransactionService
    {
        public static Transaction CreateCheckout(AccountCredentials credentials, Checkout checkout)
        {
            throw NaoAutorizado.Erro();
        }
    }

    public static class NotificationService
    {
        public static Transaction CheckTransaction(AccountCredentials credentials, string notificationCode)
        {
            throw NaoAutorizado.Erro();
        }
    }

    public static class CancelService
    {
        public static void RequestCancel(AccountCredentials credentials, string transactionCode)
        {
            throw NaoAutorizado.Erro();
        }
    }
}
