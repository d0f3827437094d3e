/*
 * Four permission tables joined only by integer ids. A special permission belongs to a screen by
 * TelaSistemaId, is granted to a user group by GuSgunAssociacaoGrupoPermissao, and GuUsuario
 * places users in groups, so every check needs explicit joins.
 */
namespace Data.Entities
{
    public class SgunTelaSistema
    {
        public int Id { get; set; }
    }

    public class SgunPermissaoEspecial
    {
        public int Id { get; set; }
        public int TelaSistemaId { get; set; }
        public string Identificador { get; set; }
    }

    public class GuSgunAssociacaoGrupoPermissao
    {
        public int Id { get; set; }
        public int PermissaoEspecialId { get; set; }
        public int GrupoUsuarioId { get; set; }
    }

    public class GuUsuario
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int GrupoUsuarioId { get; set; }
    }
}
