/*
 * Application identifiers: MinhaArea is 1 and SistemaGarnezo is 2.
 */
namespace Data.Entities
{
    public enum AplicacaoEnum
    {
        MinhaArea = 1,
        SistemaGarnezo = 2
    }
}
