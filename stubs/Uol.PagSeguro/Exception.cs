// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Exception): the error the service calls answer with.
using System.Collections.Generic;
using System.Net;
using Uol.PagSeguro.Domain;

namespace Uol.PagSeguro.Exception
{
    public class PagSeguroServiceException : System.Exception
    {
        public PagSeguroServiceException(HttpStatusCode statusCode, IList<ServiceError> errors)
            : base("PagSeguro: " + statusCode)
        {
            StatusCode = statusCode;
            Errors = errors;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public IList<ServiceError> Errors { get; private set; }
    }
}
