/*
 * Negotiated event coupon tied to a participant lot. Each lot belongs to a LoteCupom that has a
 * date window and a quantity.
 */
using System;
using System.Collections.Generic;

namespace Data.Entities
{
    public class SgunCupomNegociado
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        /// <summary>
        /// Written with its full name because, inside Data.Entities, a bare Evento resolves to the
        /// Data.Entities.Evento namespace.
        /// </summary>
        public virtual Data.Entities.Evento.Evento Evento { get; set; }
        public int ParticipanteLoteCupomId { get; set; }
        public virtual ParticipanteLoteCupom ParticipanteLoteCupom { get; set; }
        /// <summary>
        /// Participante and Usuario are two navigations to Usuario without id properties, so EF
        /// keeps them as separate associations.
        /// </summary>
        public virtual Usuario Participante { get; set; }
        public virtual Usuario Usuario { get; set; }
    }

    public class ParticipanteLoteCupom
    {
        public int Id { get; set; }
        public string NomeLote { get; set; }
        public int LoteCupomId { get; set; }
        public virtual LoteCupom LoteCupom { get; set; }
    }

    public class LoteCupom
    {
        public int Id { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int Quantidade { get; set; }
        /// <summary>
        /// Inverse side of ParticipanteLoteCupom.LoteCupom.
        /// </summary>
        public virtual ICollection<ParticipanteLoteCupom> ParticipantesLotesCupons { get; set; }
    }
}
