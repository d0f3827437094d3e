/*
 * History entry with a code, a category id and an optional end date.
 */
using System;

namespace Data.Entities
{
    public class UsuarioAtendimentoHistorico
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public int CategoriaAtendimentoId { get; set; }
        public DateTime? DataFim { get; set; }
    }
}
