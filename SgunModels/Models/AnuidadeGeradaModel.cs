namespace SgunModels.Models
{
    public class AnuidadeGeradaModel
    {
    }
}
