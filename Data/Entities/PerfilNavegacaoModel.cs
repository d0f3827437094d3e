/*
 * Input shape for PerfilNavegacao, copied field by field by its constructor. It carries no Id.
 */
namespace Data.Entities
{
    public class PerfilNavegacaoModel
    {
        public int IdUsuario { get; set; }
        public string Grupo { get; set; }
        public string Identificador { get; set; }
        public string Dados { get; set; }
    }
}
