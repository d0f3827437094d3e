/*
 * Maps a city name to the Regional covering it, through a required RegionalId.
 */
namespace Data.Entities
{
    public class CidadeRegional
    {
        public int Id { get; set; }
        public string Cidade { get; set; }
        public int RegionalId { get; set; }
        public virtual Regional Regional { get; set; }
    }
}
