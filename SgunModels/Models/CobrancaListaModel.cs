namespace SgunModels.Models
{
    public class CobrancaListaModel
    {
    }
}
