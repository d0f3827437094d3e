namespace SgunModels.Models
{
    public class BeneficiariosBoletoAnuidadeModel
    {
    }
}
