/*
 * Entity with only a key, mapped by SgunEntities to a table named Livro.
 */
namespace Data.Entities
{
    public class Livro
    {
        public int Id { get; set; }
    }
}
