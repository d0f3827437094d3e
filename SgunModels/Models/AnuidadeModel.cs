namespace SgunModels.Models
{
    public class AnuidadeModel
    {
    }
}
