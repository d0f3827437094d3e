/*
 * Pairs a service and method name with an application id.
 */
namespace CaltevoModels.Models
{
    public class AplicacaoServicoModel
    {
        public int Id { get; set; }
        public int AplicacaoId { get; set; }
        public string Servico { get; set; }
        public string Metodo { get; set; }
    }
}
