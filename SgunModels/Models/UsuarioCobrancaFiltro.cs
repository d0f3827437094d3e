/*
 * Charge filter by association type, category and login, declared in the Data.Entities.Financeiro
 * namespace.
 */
namespace Data.Entities.Financeiro
{
    public class UsuarioCobrancaFiltro
    {
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public string LoginUsuario { get; set; }
    }
}
