namespace SgunModels.Models
{
    public class BeneficiariosCartaoAnuidadeModel
    {
    }
}
