namespace SgunModels.Models
{
    public class TesteInfantilModel
    {
    }
}
