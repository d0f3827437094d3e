/*
 * Id and Tipo text with three independent flags, all false by default.
 */
namespace SgunModels.Models
{
    public class NaoAssociadoModel
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        public bool RequerDocumento { get; set; }
        public bool IsHidden { get; set; }
        public bool AcessoApc { get; set; }
    }
}
