namespace SgunModels.Models
{
    public class GuSgunValeProrrogacaoModel
    {
    }
}
