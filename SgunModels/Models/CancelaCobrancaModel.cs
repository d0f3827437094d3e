/*
 * Cancellation request for a charge identified by its token, with an observation and flags for
 * credit and PagSeguro notification.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CancelaCobrancaModel
    {
        public string Token { get; set; }
        public string Observation { get; set; }
        public bool IsCredit { get; set; }
        public bool IsNotificationPagSeguro { get; set; }
    }
}
