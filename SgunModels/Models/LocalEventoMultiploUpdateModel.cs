/*
 * Pairs an EventoId with the list of Locais, which is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LocalEventoMultiploUpdateModel
    {
        public int EventoId { get; set; }
        public List<LocalEventoMultiploModel> Locais { get; set; }
    }
}
