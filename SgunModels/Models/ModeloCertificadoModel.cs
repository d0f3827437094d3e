namespace SgunModels.Models
{
    public class ModeloCertificadoModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public string PathImagemCertificado { get; set; }
        public string PathImagemCertificadoCna { get; set; }
    }
}
