/*
 * A work submitted to an event, with Sigla, Tema, authors, main author, the CPF of author and
 * presenter, and a ResponsavelId.
 */
namespace Data.Entities.Evento
{
    public class Trabalho
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public virtual Evento Evento { get; set; }
        public string Sigla { get; set; }
        public string Tema { get; set; }
        /// <summary>
        /// All author names share one string, so listing them one by one needs parsing by the
        /// reader.
        /// </summary>
        public string Autores { get; set; }
        public string AutorPrincipal { get; set; }
        public string CpfAutor { get; set; }
        public string CpfApresentador { get; set; }
        public int ResponsavelId { get; set; }
    }
}
