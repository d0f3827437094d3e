/*
 * Logs a user's activity description and time; the user being served is optional.
 */
using System;

namespace Data.Entities
{
    public class AtividadeLog
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int? UsuarioEmAtendimentoId { get; set; }
        public string Descricao { get; set; }
        public DateTime Data { get; set; }
    }
}
