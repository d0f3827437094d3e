/*
 * Its only named value is Normal, equal to 1; the default 0 has no name.
 */
namespace Data.Entities.Evento
{
    public enum TipoAssociacaoNaoAssociado
    {
        Normal = 1
    }
}
