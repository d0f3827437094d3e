/*
 * Pairs a product code with a distributor code, both strings, under an integer Id.
 */
namespace Data.Entities.Global
{
    public class EstoqueProduto
    {
        public int Id { get; set; }
        public string CodigoProduto { get; set; }
        public string CodigoDistribuidor { get; set; }
    }
}
