/*
 * Holds an active flag for one card beneficiary on one generated fee, referenced by ids only.
 */
namespace Data.Entities.Anuidade
{
    public class BeneficiarioCartaoAnuidadeGeradaStatus
    {
        public int Id { get; set; }
        public int AnuidadeGeradaId { get; set; }
        public int BeneficiariosCartaoAnuidadeId { get; set; }
        public bool StatusAtivo { get; set; }
    }
}
