/*
 * Holds the id and description of one update category.
 */
namespace SgunModels.Models
{
    public class CategoriaAtualizacaoModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
