/*
 * Saved navigation data for one user, keyed by Grupo and Identificador.
 */
namespace Data.Entities
{
    public class PerfilNavegacao
    {
        public PerfilNavegacao()
        {
        }

        public int Id { get; set; }
        public int IdUsuario { get; set; }
        public string Grupo { get; set; }
        public string Identificador { get; set; }
        public string Dados { get; set; }

        /// <summary>
        /// Copies the model's four fields and leaves Id at 0 for the database to assign on insert.
        /// A null model throws here.
        /// </summary>
        public PerfilNavegacao(PerfilNavegacaoModel model)
        {
            IdUsuario = model.IdUsuario;
            Grupo = model.Grupo;
            Identificador = model.Identificador;
            Dados = model.Dados;
        }
    }
}
