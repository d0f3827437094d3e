/*
 * Minimal user data: Cpf, Nome and NomeCracha, Crm with CrmUf, and city and state as text, plus
 * TipoId and CategoriaUsuarioId.
 */
namespace SgunModels.Models
{
    public class NovoUsuarioSGE
    {
        public string Cpf { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public int TipoId { get; set; }
        public int CategoriaUsuarioId { get; set; }
    }
}
