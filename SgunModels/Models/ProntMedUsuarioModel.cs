/*
 * Flat snapshot of a user's name, CRM and state, association status, category name and id, and two
 * flags for approved documentation and paid annual fee.
 */
namespace SgunModels.Models
{
    public class ProntMedUsuarioModel
    {
        public string Nome { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public bool IsAssociado { get; set; }
        public string Categoria { get; set; }
        public int CategoriaId { get; set; }
        public bool DocumentacaoAprovada { get; set; }
        public bool AnuidadePaga { get; set; }
    }
}
