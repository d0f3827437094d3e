/*
 * Association types stored as 1 to 5; 0 matches no member and is the default of an unset property.
 */
namespace Data.Entities.Evento
{
    public enum TipoAssociacaoE
    {
        Associado = 1,
        NaoAssociado = 2,
        Socio = 3,
        NaoSocio = 4,
        Espontaneo = 5
    }
}
