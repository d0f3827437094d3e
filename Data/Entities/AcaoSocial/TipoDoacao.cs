/*
 * Donation handling options numbered 1 and 2, so the default 0 has no name.
 */
namespace Data.Entities.AcaoSocial
{
    public enum TipoDoacao
    {
        EntregarNaRegional = 1,
        RetirarNoLocal = 2
    }
}
