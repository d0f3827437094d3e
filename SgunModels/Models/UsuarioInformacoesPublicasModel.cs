/*
 * A user's public contact information as lists of emails, phones and addresses.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UsuarioInformacoesPublicasModel
    {
        public List<EmailModel> Emails { get; set; }
        public List<TelefoneModel> Telefones { get; set; }
        public List<EnderecoModel> Enderecos { get; set; }
    }
}
