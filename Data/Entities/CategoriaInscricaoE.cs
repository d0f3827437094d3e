/*
 * Registration categories: Associado is 1 and NaoAssociado is 2.
 */
namespace Data.Entities
{
    public enum CategoriaInscricaoE
    {
        Associado = 1,
        NaoAssociado = 2
    }
}
