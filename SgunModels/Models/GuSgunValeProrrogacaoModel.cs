/*
 * Pairs a record id with an InscricaoId; both default to zero.
 */
namespace SgunModels.Models
{
    public class GuSgunValeProrrogacaoModel
    {
        public int Id { get; set; }
        public int InscricaoId { get; set; }
    }
}
