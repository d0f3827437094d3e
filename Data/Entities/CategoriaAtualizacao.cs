/*
 * Lookup row pairing an id with an update category description.
 */
namespace Data.Entities
{
    public class CategoriaAtualizacao
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
