/*
 * Non-member categories numbered from 1, so the default 0 matches none.
 */
namespace Data.Entities
{
    public enum NaoAssociadoEnum
    {
        Estudante = 1,
        NaoAssociadoMelromex = 2,
        Nutricionista = 3
    }
}
