/*
 * Links a user id to an event id, keyed by its own Id.
 */
namespace Data.Entities
{
    public class UsuarioLiberadoEvento
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
    }
}
