namespace SgunModels.Models
{
    public class BeneficiarioCartaoModel
    {
    }
}
