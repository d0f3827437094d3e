/*
 * Result of a transaction call: numeric code, description, Tid, return URL and a PagamentoFeito
 * flag.
 */
namespace Data.Entities.Financeiro
{
    public class Resposta
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public string Tid { get; set; }
        public string UrlRetorno { get; set; }
        public bool PagamentoFeito { get; set; }
    }
}
