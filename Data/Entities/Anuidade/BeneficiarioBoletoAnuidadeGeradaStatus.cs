/*
 * Holds an active flag for one boleto beneficiary on one generated fee, referenced by ids only.
 */
namespace Data.Entities.Anuidade
{
    public class BeneficiarioBoletoAnuidadeGeradaStatus
    {
        public int Id { get; set; }
        public int AnuidadeGeradaId { get; set; }
        public int BeneficiariosBoletoAnuidadeId { get; set; }
        public bool StatusAtivo { get; set; }
    }
}
