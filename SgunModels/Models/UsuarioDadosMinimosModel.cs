/*
 * Minimal user identity: id, the Guid as a string, name, badge name, photo path, association flag
 * and category id with its name.
 */
namespace SgunModels.Models
{
    public class UsuarioDadosMinimosModel
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string PathFoto { get; set; }
        public bool IsAssociado { get; set; }
        public int CategoriaId { get; set; }
        public string CategoriaNome { get; set; }
    }
}
