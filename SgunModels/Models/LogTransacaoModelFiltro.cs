namespace SgunModels.Models
{
    public class LogTransacaoModelFiltro
    {
    }
}
