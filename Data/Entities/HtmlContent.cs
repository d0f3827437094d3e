/*
 * Stores HTML text per application, with rows told apart by the Tipo string.
 */
namespace Data.Entities
{
    public class HtmlContent
    {
        public int Id { get; set; }
        public int ApplicationId { get; set; }
        public string Tipo { get; set; }
        public string Conteudo { get; set; }
    }
}
