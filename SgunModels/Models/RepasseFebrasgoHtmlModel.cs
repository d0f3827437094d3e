/*
 * Pairs a RepasseFebrasgoXml record's id and its date, held as a string, with an HTML string.
 */
namespace SgunModels.Models
{
    public class RepasseFebrasgoHtmlModel
    {
        public int RepasseFebrasgoXmlId { get; set; }
        public string RepasseFebrasgoXmlData { get; set; }
        public string HTML { get; set; }
    }
}
