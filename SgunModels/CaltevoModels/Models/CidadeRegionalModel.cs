/*
 * City name tied to a region through RegionalId.
 */
namespace CaltevoModels.Models
{
    public class CidadeRegionalModel
    {
        public int Id { get; set; }
        public string Cidade { get; set; }
        public int RegionalId { get; set; }
    }
}
