/*
 * Phone kinds numbered from 0, so an unset value reads as Residencial rather than NaoInformado.
 */
namespace Data.Entities
{
    public enum TipoTelefone
    {
        Residencial = 0,
        Celular = 1,
        Comercial = 2,
        NaoInformado = 3
    }
}
