/*
 * Holds a search text and a search type, both plain strings.
 */
namespace Data.Entities.Financeiro
{
    public class BuscaCnab
    {
        public string Busca { get; set; }
        public string TipoBuscaCnab { get; set; }
    }
}
