/*
 * Two string members, Event and Data, with no behavior or parsing.
 */
namespace SgunModels.Models
{
    public class FebrasgoModel
    {
        public string Event { get; set; }
        public string Data { get; set; }
    }
}
