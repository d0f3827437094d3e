namespace SgunModels.Models
{
    public class CobrancaFiltroModel
    {
    }
}
