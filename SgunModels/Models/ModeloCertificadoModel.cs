/*
 * Per-event template with two text bodies, two image paths and a double Topo.
 */
namespace SgunModels.Models
{
    public class ModeloCertificadoModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public string Texto { get; set; }
        public string TextoTrabalho { get; set; }
        public string PathImagemCertificado { get; set; }
        public string PathImagemCertificadoCna { get; set; }
        public double Topo { get; set; }
    }
}
