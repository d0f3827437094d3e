/*
 * Ties an Aplicacao to a service and method name pair, both stored as strings.
 */
namespace Data.Entities
{
    public class AplicacaoServico
    {
        public int Id { get; set; }
        public int AplicacaoId { get; set; }
        public virtual Aplicacao Aplicacao { get; set; }
        public string Servico { get; set; }
        public string Metodo { get; set; }
    }
}
