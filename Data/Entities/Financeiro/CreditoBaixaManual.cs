/*
 * Input for a manual credit on a Cobranca: the amount plus the id and display name of the user.
 */
namespace Data.Entities.Financeiro
{
    public class CreditoBaixaManual
    {
        public int CobrancaId { get; set; }
        public int UserId { get; set; }
        public string UserLoggedName { get; set; }
        public decimal Valor { get; set; }
    }
}
