/*
 * Carries a CobrancaSGunId, a Hash string and an optional ResponsavelId that can be null.
 */
namespace Data.Entities.Financeiro
{
    public class BoletoManualSgun
    {
        public int CobrancaSGunId { get; set; }
        public string Hash { get; set; }
        public int? ResponsavelId { get; set; }
    }
}
