/*
 * Describes an event material by name, file URL and a Group label.
 */
namespace Data.Entities.Evento
{
    public class MaterialEvento
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string UrlFile { get; set; }
        public string Group { get; set; }
    }
}
