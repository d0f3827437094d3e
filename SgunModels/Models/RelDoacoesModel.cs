/*
 * Donation report parameters, where model, type and regional are plain integers with no enum, plus
 * Path and Link.
 */
namespace SgunModels.Models
{
    public class RelDoacoesModel
    {
        public int Modelo { get; set; }
        public int Tipo { get; set; }
        public int Regional { get; set; }
        public string Path { get; set; }
        public string Link { get; set; }
    }
}
