/*
 * Import stages numbered from 1: waiting, processing, finished.
 */
namespace Data.Entities.Anuidade
{
    public enum ImportaAnuidadeStatus
    {
        Aguardando = 1,
        Processando = 2,
        Finalizado = 3
    }
}
