/*
 * Pairs a registration id with the choice of receiving the badge at home.
 */
namespace SgunModels.Models
{
    public class ReceberCrachaEmCasaModel
    {
        public int InscricaoId { get; set; }
        public bool ReceberCrachaEmCasa { get; set; }
    }
}
