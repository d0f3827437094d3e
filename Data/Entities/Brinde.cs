/*
 * Assigns a gift product to a user by ids, with a virtual Usuario navigation.
 */
namespace Data.Entities
{
    public class Brinde
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public int ProdutoBrindeId { get; set; }
    }
}
