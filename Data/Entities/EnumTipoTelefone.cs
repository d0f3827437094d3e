/*
 * Phone types numbered from 0, so an unset value reads as Residencial.
 */
namespace Data.Entities
{
    public enum EnumTipoTelefone
    {
        Residencial = 0,
        Celular = 1,
        Comercial = 2
    }
}
