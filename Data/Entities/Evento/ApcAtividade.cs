/*
 * An APC activity tied to its EventoApc, with the enrolments of users signed up for it.
 */
using System.Collections.Generic;

namespace Data.Entities.Evento
{
    public class ApcAtividade
    {
        public int Id { get; set; }
        public virtual EventoApc Apc { get; set; }
        public virtual ICollection<ApcAtividadesInscricao> Inscritos { get; set; }
    }
}
