/*
 * Lookup row pairing an id with a registration category type.
 */
namespace Data.Entities
{
    public class CategoriaInscricao
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
    }
}
