/*
 * Minimal row that ties an Id to an InscricaoId, with no navigation properties.
 */
namespace Data.Entities
{
    public class GuSgunValeProrrogacao
    {
        public int Id { get; set; }
        public int InscricaoId { get; set; }
    }
}
