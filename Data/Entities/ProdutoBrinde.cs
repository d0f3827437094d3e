/*
 * Gift product holding only an id and a description.
 */
namespace Data.Entities
{
    public class ProdutoBrinde
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
