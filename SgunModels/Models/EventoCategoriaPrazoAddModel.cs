/*
 * Pairs one EventoId with a list of EventoCategoriaPrazoModel entries, which is null until set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoCategoriaPrazoAddModel
    {
        public int EventoId { get; set; }
        public List<EventoCategoriaPrazoModel> EventoCategoriaPrazos { get; set; }
    }
}
