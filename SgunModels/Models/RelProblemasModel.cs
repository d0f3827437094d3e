/*
 * Report parameters with Path, Link and an integer RelType selector.
 */
namespace SgunModels.Models
{
    public class RelProblemasModel
    {
        public string Path { get; set; }
        public string Link { get; set; }
        public int RelType { get; set; }
    }
}
