/*
 * Criteria for searching registrations; Inativa is nullable, giving a third value besides true and
 * false, while the integer keys default to 0 when not set.
 */
namespace Data.Entities.Evento
{
    public class InscricaoFiltro
    {
        public int EventoId { get; set; }
        public string Sigla { get; set; }
        public int CategoriaId { get; set; }
        public string PalavraChave { get; set; }
        public bool? Inativa { get; set; }
    }
}
