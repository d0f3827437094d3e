/*
 * Application kinds numbered 1 to 5, from INSCRICAO through Assinaturas.
 */
namespace Data.Entities
{
    public enum EnumAplicacao
    {
        INSCRICAO = 1,
        ECARTEIRA = 2,
        Eventos = 3,
        Extensao = 4,
        Assinaturas = 5
    }
}
