/*
 * A named file URL tagged with a Group string.
 */
namespace SgunModels.Models
{
    public class MaterialEventoModel
    {
        public string Name { get; set; }
        public string UrlFile { get; set; }
        public string Group { get; set; }
    }
}
