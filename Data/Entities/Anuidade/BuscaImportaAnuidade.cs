/*
 * Carries a search term and a CNAB search type, both as plain strings.
 */
namespace Data.Entities.Anuidade
{
    public class BuscaImportaAnuidade
    {
        public string Busca { get; set; }
        public string TipoBuscaCnab { get; set; }
    }
}
