/*
 * Keeps an active flag for one card beneficiary on one event registration, by ids only.
 */
namespace Data.Entities.Evento
{
    public class BeneficiarioCartaoInscricaoStatus
    {
        public int Id { get; set; }
        public int InscricaoId { get; set; }
        public int BeneficiariosCartaoEventoId { get; set; }
        public bool StatusAtivo { get; set; }
    }
}
