/*
 * Pairs a target user id with a logged-in user id, as two plain integers.
 */
namespace CaltevoModels.Models
{
    public class UsuarioLiberadoBoletoModel
    {
        public int UsuarioId { get; set; }
        public int UsuarioLogadoId { get; set; }
    }
}
