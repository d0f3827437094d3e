namespace SgunModels.Models
{
    public class ListaAnuidadeGeradaModel
    {
    }
}
