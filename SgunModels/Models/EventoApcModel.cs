/*
 * Two independent flags with no behavior, both false by default.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoApcModel
    {
        public bool AtividadeUnica { get; set; }
        public bool Cientifico { get; set; }
    }
}
