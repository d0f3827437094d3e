/*
 * Billing view of a user with login, name, email, the phone split into DDI, DDD and number
 * strings, association type and category, and the billing address. The address comes both as an id
 * and as a nested model, and nothing here keeps the two in sync.
 */
using Data.Entities.Financeiro;

namespace SgunModels.Models
{
    public class UsuarioCobrancaModel
    {
        public int Id { get; set; }
        public string LoginUsuario { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string TelefoneDDI { get; set; }
        public string TelefoneDDD { get; set; }
        public string TelefoneNumero { get; set; }
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public int EnderecoCobrancaId { get; set; }
        public EnderecoCobrancaModel EnderecoCobranca { get; set; }
    }
}
