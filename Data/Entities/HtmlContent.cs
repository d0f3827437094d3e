namespace Data.Entities
{
    public class HtmlContent
    {
        public int Id { get; set; }
    }
}
