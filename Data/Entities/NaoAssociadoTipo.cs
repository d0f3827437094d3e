/*
 * Non-member kinds numbered from 1, so the default 0 names none.
 */
namespace Data.Entities
{
    public enum NaoAssociadoTipo
    {
        Estudante = 1,
        PosGraduando = 2,
        Autor = 3,
        Residente = 4
    }
}
