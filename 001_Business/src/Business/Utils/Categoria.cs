/*
 * Enumerations for member categories and approval levels. Several Categoria names reuse earlier
 * numbers, so Benemerito equals Equiparado, Emerito equals Fundador, SgunCentral equals Associado
 * and Academic equals Efetivo.
 */
namespace Business
{
    public enum Categoria
    {
        Default = 0,
        Associado = 1,
        Efetivo = 2,
        Residente = 3,
        Estudante = 4,
        Numerario = 5,
        Equiparado = 6,
        Fundador = 7,
        Agregado = 8,
        TermoAceite = 9,
        Integrante = 10,
        Solletro = 11,
        Colaborador = 12,
        Benemerito = 6,
        Emerito = 7,
        SgunCentral = 1,
        Academic = 2
    }

    public enum StatusAprovacao
    {
        Aprovado = 1,
        AprovadoSupervisor = 2,
        AprovadoPresidente = 3
    }
}
