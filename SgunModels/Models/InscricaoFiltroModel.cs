/*
 * Filter holding only an EventoId, which is zero when not set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InscricaoFiltroModel
    {
        public int EventoId { get; set; }
    }
}
