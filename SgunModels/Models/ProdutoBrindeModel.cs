/*
 * Id and description pair for a gift product.
 */
namespace SgunModels.Models
{
    public class ProdutoBrindeModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
