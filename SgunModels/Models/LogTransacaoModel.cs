namespace SgunModels.Models
{
    public class LogTransacaoModel
    {
    }
}
