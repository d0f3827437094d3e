/*
 * Holds a search text and a TipoBuscaCnab choice. The tests post these two fields as the filter of
 * GetAllImportaAnuidade.
 */
namespace SgunModels.Models
{
    public class BuscaCnabModel
    {
        public string Busca { get; set; }
        public string TipoBuscaCnab { get; set; }
    }
}
