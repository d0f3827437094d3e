/*
 * One priced entry keyed by an event and several integer codes; Prazo is a non-nullable DateTime
 * and reads DateTime.MinValue when unset.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoCategoriaPrazoModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public int Categoria { get; set; }
        public string CategoriaNome { get; set; }
        public int CategoriaEvento { get; set; }
        public int PrazoEvento { get; set; }
        public bool GanhaAnuidade { get; set; }
        public DateTime Prazo { get; set; }
        /// <summary>
        /// This is a plain int rather than the EnumGlobalModel.TipoAssociacao enum, so any integer
        /// fits, and comparing it with the enum needs a cast.
        /// </summary>
        public int TipoAssociacao { get; set; }
        public decimal Valor { get; set; }
    }
}
