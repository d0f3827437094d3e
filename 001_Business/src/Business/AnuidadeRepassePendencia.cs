/*
 * Four pending states; SemPendencia is zero, so it is the default value.
 */
namespace Business
{
    public enum AnuidadeRepassePendencia
    {
        SemPendencia,
        ProblemaDocumentacao,
        EnderecoInvalido,
        Todos
    }
}
