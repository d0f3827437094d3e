/*
 * Card beneficiary types; Evento, numbered 1, is the only member.
 */
namespace Data.Entities
{
    public enum BeneficiarioCartaoType
    {
        Evento = 1
    }
}
