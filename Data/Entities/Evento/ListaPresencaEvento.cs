/*
 * Flat row for an attendance list, combining event description and dates with the registrant's
 * name, document and association data; association type and category are strings here, unlike the
 * enum and int on Inscricao.
 */
using System;

namespace Data.Entities.Evento
{
    public class ListaPresencaEvento
    {
        public string DescricaoEvento { get; set; }
        public DateTime DataInicialEvento { get; set; }
        public DateTime DataFinalEvento { get; set; }
        public string NomeInscrito { get; set; }
        public string Documento { get; set; }
        public string TipoAssociacao { get; set; }
        public string CategoriaAssociado { get; set; }
    }
}
