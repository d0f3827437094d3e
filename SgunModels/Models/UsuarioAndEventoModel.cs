/*
 * Pairs a user id with an event id.
 */
namespace SgunModels.Models
{
    public class UsuarioAndEventoModel
    {
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
    }
}
