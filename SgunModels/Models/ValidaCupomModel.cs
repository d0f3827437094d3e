/*
 * Coupon check request with user, event and the coupon code string.
 */
namespace SgunModels.Models
{
    public class ValidaCupomModel
    {
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
        public string CodCupom { get; set; }
    }
}
