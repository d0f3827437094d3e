/*
 * Certificate report parameters: an inactive flag, the event id, and Path and Link.
 */
namespace SgunModels.Models
{
    public class RelatorioCertificadosModel
    {
        public bool Inativa { get; set; }
        public int EventoId { get; set; }
        public string Path { get; set; }
        public string Link { get; set; }
    }
}
