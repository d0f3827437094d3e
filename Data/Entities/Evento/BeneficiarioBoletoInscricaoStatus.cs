/*
 * Keeps an active flag for one boleto beneficiary on one event registration, by ids only.
 */
namespace Data.Entities.Evento
{
    public class BeneficiarioBoletoInscricaoStatus
    {
        public int Id { get; set; }
        public int InscricaoId { get; set; }
        public int BeneficiariosBoletoEventoId { get; set; }
        public bool StatusAtivo { get; set; }
    }
}
