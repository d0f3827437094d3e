/*
 * Validation states stored as integers. The later names are aliases, so Validado, Sim and
 * Regularizado all compare equal to Aprovado (1).
 */
namespace Data.Entities.Global
{
    public enum ValidacaoGarnezo
    {
        Pendente = 0,
        Aprovado = 1,
        Reprovado = 2,
        AguardandoConfirmacao = 3,
        Analise = 4,
        Shadow = 5,
        Aprovada = Aprovado,
        Validado = Aprovado,
        Validada = Aprovado,
        Sim = Aprovado,
        Regularizado = Aprovado,
        Reprovada = Reprovado,
        NaoConferido = Pendente
    }
}
