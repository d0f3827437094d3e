/*
 * Wraps a single LocalEventoModel, which is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LocalEventoAddModel
    {
        public LocalEventoModel LocalEvento { get; set; }
    }
}
