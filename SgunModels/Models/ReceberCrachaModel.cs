/*
 * Identifies a badge hand-over by registration id and user id.
 */
namespace SgunModels.Models
{
    public class ReceberCrachaModel
    {
        public int InscricaoId { get; set; }
        public int UsuarioId { get; set; }
    }
}
