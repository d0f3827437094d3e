/*
 * Carries only the text of a rejection reason.
 */
namespace CaltevoModels.Models
{
    public class AprovarOuRecusarModel
    {
        public string MotivoReprovacao { get; set; }
    }
}
