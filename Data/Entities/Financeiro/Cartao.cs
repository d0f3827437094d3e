/*
 * Card subtype of Pagamento, adding beneficiary and CedenteCartao references, a StatusTransacao
 * and a TokenCartao.
 */
using Data.Entities.Global;

namespace Data.Entities.Financeiro
{
    public class Cartao : Pagamento
    {
        public Cartao()
        {
        }

        /// <summary>
        /// Hands the Cobranca to the base constructor so the payment is tied to its charge from
        /// creation.
        /// </summary>
        public Cartao(Cobranca cobranca) : base(cobranca)
        {
        }

        public int BeneficiarioCartaoId { get; set; }
        public virtual BeneficiarioCartao BeneficiarioCartao { get; set; }
        public int CedenteCartaoId { get; set; }
        public virtual CedenteCartao CedenteCartao { get; set; }
        /// <summary>
        /// An unset StatusTransacao is 0, which is none of the enum's named values.
        /// </summary>
        public StatusTransacao StatusTransacao { get; set; }
        public string TokenCartao { get; set; }
    }
}
