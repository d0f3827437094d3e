/*
 * Plain data holder pairing an application id with service, method and translation strings.
 */
namespace CaltevoModels.Models
{
    public class ServicoModel
    {
        public int Id { get; set; }
        public int AplicacaoId { get; set; }
        public string Servico { get; set; }
        public string Metodo { get; set; }
        public string Traducao { get; set; }
    }
}
