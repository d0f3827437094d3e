/*
 * A user flagged with a problem: id, name, login, the problem text and an invalid CPF/CNPJ value,
 * with the user's addresses, phones and emails.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UserProblemModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Problem { get; set; }
        public string CpfCnpjInvalido { get; set; }
        public List<EnderecoModel> ListEndereco { get; set; }
        public List<TelefoneModel> ListTelefone { get; set; }
        public List<EmailModel> ListEmail { get; set; }
    }
}
