/*
 * Links an event to a category and an association type for one date in Prazo, with the Valor
 * charged and a GanhaAnuidade flag for that combination.
 */
using System;

namespace Data.Entities.Evento
{
    public class EventoCategoriaPrazo
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public virtual Evento Evento { get; set; }
        public int Categoria { get; set; }
        /// <summary>
        /// CategoriaNome sits beside the numeric Categoria and is not derived from it, so the two
        /// can drift apart if only one is updated.
        /// </summary>
        public string CategoriaNome { get; set; }
        public TipoAssociacaoE TipoAssociacao { get; set; }
        public DateTime Prazo { get; set; }
        public decimal Valor { get; set; }
        public bool GanhaAnuidade { get; set; }
    }
}
