/*
 * A location with its own NumeroVagas and address plus a LocalEvento reference; both nested
 * objects start null, and nothing ties NumeroVagas to the event's total.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LocalEventoMultiploModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string TelefoneContato { get; set; }
        public int NumeroVagas { get; set; }
        public EnderecoEventoModel EnderecoEvento { get; set; }
        public LocalEventoModel LocalEvento { get; set; }
    }
}
