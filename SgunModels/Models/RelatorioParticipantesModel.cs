/*
 * Participant report parameters, with the participant ids packed into one string.
 */
namespace SgunModels.Models
{
    public class RelatorioParticipantesModel
    {
        public string Path { get; set; }
        public string Link { get; set; }
        public string ParticipantesSgunIds { get; set; }
    }
}
