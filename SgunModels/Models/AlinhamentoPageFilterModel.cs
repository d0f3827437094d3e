/*
 * Declares AlinhamentoPageFilterModel, a class with no members at all.
 */
namespace SgunModels.Models
{
    public class AlinhamentoPageFilterModel
    {
    }
}
