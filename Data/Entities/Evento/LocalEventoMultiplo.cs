/*
 * One of several venues of an event, keyed by EventoId, with a seat count in NumeroVagas, an
 * address and the Inscricao rows tied to it.
 */
using System.Collections.Generic;

namespace Data.Entities.Evento
{
    public class LocalEventoMultiplo
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public string Nome { get; set; }
        public string TelefoneContato { get; set; }
        public int NumeroVagas { get; set; }
        public virtual EnderecoEvento EnderecoEvento { get; set; }
        public virtual ICollection<Inscricao> Inscricoes { get; set; }
    }
}
