/*
 * Credit amount tied to one registration and one user.
 */
namespace SgunModels.Models
{
    public class ValorCreditoInscricaoModel
    {
        public int InscricaoId { get; set; }
        public int UserId { get; set; }
        public decimal Valor { get; set; }
    }
}
