namespace SgunModels.Models
{
    public class ReturnModel
    {
    }
}
