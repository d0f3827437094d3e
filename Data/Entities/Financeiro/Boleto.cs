/*
 * Boleto subtype of Pagamento: it inherits the base fields and adds the beneficiary, the
 * CedenteBoleto data and the barcode string.
 */
using Data.Entities.Global;

namespace Data.Entities.Financeiro
{
    public class Boleto : Pagamento
    {
        public Boleto()
        {
        }

        /// <summary>
        /// Passes the Cobranca to Pagamento, which stores it in its Cobranca property.
        /// </summary>
        public Boleto(Cobranca cobranca) : base(cobranca)
        {
        }

        public int BeneficiarioBoletoId { get; set; }
        public virtual BeneficiarioBoleto BeneficiarioBoleto { get; set; }
        public int CedenteBoletoId { get; set; }
        public virtual CedenteBoleto CedenteBoleto { get; set; }
        public string CodigoBarra { get; set; }
    }
}
