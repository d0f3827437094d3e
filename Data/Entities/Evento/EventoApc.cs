/*
 * Holds per-event Apc settings: two flags and the collection of ApcAtividade entries attached to
 * it.
 */
using System.Collections.Generic;

namespace Data.Entities.Evento
{
    public class EventoApc
    {
        public int Id { get; set; }
        public bool AtividadeUnica { get; set; }
        public bool Cientifico { get; set; }
        public virtual ICollection<ApcAtividade> Atividades { get; set; }
    }
}
