/*
 * Coupon control modes numbered 1 to 3; an unset value of 0 matches none of them.
 */
namespace Data.Entities.Evento
{
    public enum TipoControleCupom
    {
        Pessoal = 1,
        Generico = 2,
        Unico = 3
    }
}
