namespace SgunModels.Models
{
    public class CargoModel
    {
    }
}
