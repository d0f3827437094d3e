/*
 * Holds one event id and a list of CupomModel coupons.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CupomAddModel
    {
        public int EventoId { get; set; }
        public List<CupomModel> Cupons { get; set; }
    }
}
