namespace Data.Entities
{
    public enum CategoriaUsuario
    {
        Aposentado = 1,
        EmeritoPermanente = 2
    }
}
