/*
 * Processing stages of a Cnab record numbered 1 to 3; 0 has no name.
 */
namespace Data.Entities.Financeiro
{
    public enum CnabStatus
    {
        AguardandoProcessamento = 1,
        EmProcessamento = 2,
        Processado = 3
    }
}
