/*
 * One navigation profile entry per user, keyed by group and identifier, with its payload kept as
 * an opaque string in Dados.
 */
namespace SgunModels.Models
{
    public class PerfilNavegacaoModel
    {
        public int Id { get; set; }
        public int IdUsuario { get; set; }
        public string Grupo { get; set; }
        public string Identificador { get; set; }
        public string Dados { get; set; }
    }
}
