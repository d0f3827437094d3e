/*
 * Holds a resident user's document review result: a status code, an optional approval date and a
 * refusal reason.
 */
using System;

namespace Data.Entities
{
    public class UsuarioResidente
    {
        public int Id { get; set; }
        public int StatusAvaliacaoDocumento { get; set; }
        public DateTime? DataAproveitamentoDocumento { get; set; }
        public string MotivoReprovacao { get; set; }
    }
}
