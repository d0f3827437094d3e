/*
 * Carries a single charge id, an array of charge ids and a template name, and nothing here
 * enforces which one is filled.
 */
namespace SgunModels.Models
{
    public class ReciboModel
    {
        public int CobrancaId { get; set; }
        public int[] CobrancasIds { get; set; }
        public string Modelo { get; set; }
    }
}
