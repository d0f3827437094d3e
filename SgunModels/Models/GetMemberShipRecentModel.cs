/*
 * Query with a login, a start year and an end year, and a status id; nothing checks that
 * AnoInicial is not above AnoFinal.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class GetMemberShipRecentModel
    {
        public string Login { get; set; }
        public int AnoInicial { get; set; }
        public int AnoFinal { get; set; }
        public int StatusAnuidadeId { get; set; }
    }
}
