/*
 * Transaction types whose explicit codes, such as 4 or 40, are non-sequential.
 */
namespace Business.Utils
{
    public enum TipoTransacao
    {
        AVista = 4,
        ParceladoEmissor = 6,
        ParceladoEstabelecimento = 8,
        IATAAVista = 39,
        IATAParcelada = 40
    }
}
