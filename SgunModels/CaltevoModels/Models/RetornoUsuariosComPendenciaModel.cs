namespace CaltevoModels.Models
{
    public class RetornoUsuariosComPendenciaModel
    {
    }
}
