/*
 * Names only user categories 6 and 7; any other number can still be stored, unnamed.
 */
namespace Data.Entities
{
    public enum CategoriaUsuario
    {
        Aposentado = 6,
        EmeritoPermanente = 7
    }
}
