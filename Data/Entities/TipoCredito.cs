/*
 * Credit kinds numbered from 0, so an unset value reads as Anuidade.
 */
namespace Data.Entities
{
    public enum TipoCredito
    {
        Anuidade = 0,
        Inscricao = 1,
        Evento = 2,
        CongressoAmigo = 3,
        Militar = 4,
        Debito = 5
    }
}
