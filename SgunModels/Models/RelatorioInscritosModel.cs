/*
 * Registrant report filters where every filter is a string, so parsing and handling of empty
 * values fall to the consumer. Inativa, Path and Link complete the request.
 */
namespace SgunModels.Models
{
    public class RelatorioInscritosModel
    {
        /// <summary>
        /// This is a string here, unlike the integer EventoId of the other report models.
        /// </summary>
        public string EventoId { get; set; }
        public string Associacao { get; set; }
        public string CategoriaAssociado { get; set; }
        public string CategoriaNaoAssociado { get; set; }
        public string Status { get; set; }
        public bool Inativa { get; set; }
        public string Path { get; set; }
        public string Link { get; set; }
    }
}
