namespace SgunModels.Models
{
    public class BeneficiarioBoletoModel
    {
    }
}
