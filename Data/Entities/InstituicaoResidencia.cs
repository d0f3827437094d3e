/*
 * Institution with a name, city and state, referenced from Usuario.InstituicaoResidencia.
 */
namespace Data.Entities
{
    public class InstituicaoResidencia
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
