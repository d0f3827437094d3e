/*
 * Links a user id to an event id, with its own row id and an annual-liberation flag.
 */
namespace CaltevoModels.Models
{
    public class UsuarioLiberadoEventoModel
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
        public bool isAnualLiberation { get; set; }
    }
}
