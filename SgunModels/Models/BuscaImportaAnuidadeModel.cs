/*
 * Holds a search text and a string naming the CNAB search type.
 */
namespace SgunModels.Models
{
    public class BuscaImportaAnuidadeModel
    {
        public string Busca { get; set; }
        public string TipoBuscaCnab { get; set; }
    }
}
