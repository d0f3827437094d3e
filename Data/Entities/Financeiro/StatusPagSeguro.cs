/*
 * Seven notification statuses numbered 1 to 7; they do not line up with StatusCobranca, e.g.
 * Cancelada is 7 here but 4 there.
 */
namespace Data.Entities.Financeiro
{
    public enum StatusPagSeguro
    {
        AguardandoPagamento = 1,
        EmAnalise = 2,
        Paga = 3,
        Disponivel = 4,
        EmDisputa = 5,
        Devolvida = 6,
        Cancelada = 7
    }
}
