namespace SgunModels.Models
{
    public class BuscaImportaAnuidadeModel
    {
    }
}
