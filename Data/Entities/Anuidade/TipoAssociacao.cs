/*
 * Association and charge types numbered 1 to 17, declared in Data.Entities.Financeiro. Two members
 * use accented identifiers that references must match exactly.
 */
namespace Data.Entities.Financeiro
{
    public enum TipoAssociacao
    {
        Associado = 1,
        NaoAssociado = 2,
        Profissional = 3,
        Estudante = 4,
        RQE = 5,
        RQENaoSocio = 6,
        Anuidade = 7,
        Atleta = 8,
        Coparticipante = 9,
        Grupo = 10,
        Avulso = 11,
        Servico = 12,
        Individual = 13,
        Patrocinadora = 14,
        Espontaneo = 15,
        Sócio = 16,
        NãoSócio = 17
    }
}
