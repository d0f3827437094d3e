/*
 * A school with full and short description plus city and state.
 */
namespace Data.Entities
{
    public class Faculdade
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string DescricaoAbreviada { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
