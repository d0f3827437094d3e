/*
 * Card transaction states 1 to 4; 0 has no name.
 */
namespace Data.Entities.Financeiro
{
    public enum StatusTransacao
    {
        AguardandoProcessamento = 1,
        Autorizada = 2,
        NaoAutorizada = 3,
        Expirada = 4
    }
}
