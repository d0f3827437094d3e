/*
 * Declares no members, so instances carry no data of their own.
 */
namespace Data.Entities.Financeiro
{
    public class DocumentoFinanceiro
    {
    }
}
