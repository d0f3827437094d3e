/*
 * Settlement kinds; MANUAL, Automatica and AUTOMATICO are aliases, leaving five distinct values, 1
 * to 5.
 */
namespace Data.Entities.Financeiro
{
    public enum TipoBaixa
    {
        Manual = 1,
        MANUAL = Manual,
        Automatico = 2,
        Automatica = Automatico,
        AUTOMATICO = Automatico,
        Isencao = 3,
        Outros = 4,
        Baixa = 5
    }
}
