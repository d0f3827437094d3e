/*
 * One invoice line pointing at a CategoriaInscricao through CategoriaId.
 */
namespace Data.Entities
{
    public class FaturaItem
    {
        public int Id { get; set; }
        public int CategoriaId { get; set; }
        public virtual CategoriaInscricao Categoria { get; set; }
    }
}
