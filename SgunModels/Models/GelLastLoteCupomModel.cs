/*
 * Query input made of an EventoId and a ResponsavelId, both zero by default.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class GelLastLoteCupomModel
    {
        public int EventoId { get; set; }
        public int ResponsavelId { get; set; }
    }
}
