/*
 * Updates a billing address and, when asked, copies it into the user's own billing address, all
 * inside one TransactionScope. UpdateEnderecoCobranca validates through
 * ValidateUpdateEnderecoCobranca and saves the EnderecoCobranca. When the flag is set, it then
 * loads the user by login, finds that user's Endereco marked DeCobranca, overwrites its fields and
 * clears the user's EnderecoInvalido flag. Validation messages are collected in UError and
 * returned through UMessage.
 */
using Business.Utils;
using System;
using System.Linq;
using System.Linq.Expressions;
using Data;
using Data.Entities.Financeiro;
using TNValidate;
using Data.Entities;
using System.Transactions;

namespace Business
{
    public class RepEnderecoCobranca : Repositories.GenericRepository<EnderecoCobranca>
    {
        private Validator validator;
        private RepUsuario repUsuario;
        private RepEndereco repEndereco;

        public RepEnderecoCobranca(SgunEntities context)
            : base(context)
        {
            this.validator = new Validator(ValidationLanguageEnum.Portuguese);
            // Both helper repositories get the same context instance as this repository.
            repUsuario = new RepUsuario(context);
            repEndereco = new RepEndereco(context);
        }

        public EnderecoCobranca GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        public String UpdateEnderecoCobranca(EnderecoCobranca endereco,string loginUsuario,bool alteraEnderecoCobrancaEmUsuario)
        {
            try
            {
                // The scope is completed only at the end. An early return or an exception disposes
                // it without Complete, so the System.Transactions transaction is rolled back.
                using (TransactionScope scope = new TransactionScope())
                {
                    if (endereco == null)
                    {
                        return UMessage.SendMessage("Endereço não encontrado", UMessageType.Fault); 
                    }

                    // ValidateUpdateEnderecoCobranca returns true when there are errors, and the
                    // reply then lists every message in UError.
                    if (ValidateUpdateEnderecoCobranca(endereco))
                    {
                        return UMessage.SendMessage(UError.ListErrors(), UMessageType.Fault);
                    }

                    Update(endereco);
                    SaveChanges();

                    if(alteraEnderecoCobrancaEmUsuario)
                    {
                        Usuario usuario = repUsuario.GetUsuarioByLoginWithIncludes(loginUsuario);

                        // Filters the user's addresses that are flagged DeCobranca. First() takes
                        // a match and throws when there is none, which ends in the Fault reply
                        // from the outer catch.
                        var endereco_de_cobranca = repEndereco.Where(x => x.DeCobranca == true && x.Usuario.Id == usuario.Id);

                        endereco_de_cobranca.First().Bairro = endereco.Bairro;
                        endereco_de_cobranca.First().Cep = endereco.Cep;
                        endereco_de_cobranca.First().Cidade = endereco.Cidade;
                        endereco_de_cobranca.First().Complemento = endereco.Complemento;
                        endereco_de_cobranca.First().DeCobranca = true;
                        endereco_de_cobranca.First().Estado = endereco.Estado;
                        endereco_de_cobranca.First().Logradouro = endereco.Logradouro;
                        endereco_de_cobranca.First().Numero = endereco.Numero;
                        // The user's EnderecoInvalido flag is cleared in the same save as the
                        // address copy.
                        usuario.EnderecoInvalido = false;

                        repEndereco.Update(endereco_de_cobranca.First());
                        repUsuario.Update(usuario);
                        // A single SaveChanges on this repository runs after the updates made
                        // through the other two repositories, which share its context.
                        SaveChanges();
                    }

                    scope.Complete();
                    
                }
            }
            catch(Exception e)
            {
                // Any exception raised inside the scope ends here as a Fault reply carrying the
                // exception message.
                return UMessage.SendMessage("Houve um erro ao tentar atualizar o endereço: " + e.Message, UMessageType.Fault); 
            }

            return UMessage.SendSuccess("Endereço atualizado com sucesso.");
        }

        /// <summary>
        /// Returns true when the address is invalid, the same convention IsInvalid uses. A null
        /// address adds its own message and returns before any field is read. Id must be non-zero,
        /// and Cep, Estado, Cidade, Bairro, Logradouro and Numero must not be empty.
        /// </summary>
        public Boolean ValidateUpdateEnderecoCobranca(EnderecoCobranca endereco)
        {
            if (endereco == null)
            {
                UError.AddMessage("O endereço não pode ser null");
                return true;
            }

            validator.That(endereco.Id, "Id").Not().IsZero("O ID do endereço é inválido.");
            validator.That(endereco.Cep, "Cep").Not().IsEmpty("O preenchimento do campo \"CEP\" é obrigatório.");
            validator.That(endereco.Estado, "Estado").Not().IsEmpty("O preenchimento do campo \"Estado\" é obrigatório.");
            validator.That(endereco.Cidade, "Cidade").Not().IsEmpty("O preenchimento do campo \"Cidade\" é obrigatório.");
            validator.That(endereco.Bairro, "Bairro").Not().IsEmpty("O preenchimento do campo \"Bairro\" é obrigatório.");
            validator.That(endereco.Logradouro, "Logradouro").Not().IsEmpty("O preenchimento do campo \"Logradouro\" é obrigatório.");
            validator.That(endereco.Numero, "Numero").Not().IsEmpty("O preenchimento do campo \"Numero\" é obrigatório.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }


        /// <summary>
        /// Checks fewer fields than ValidateUpdateEnderecoCobranca, with no Id or Logradouro rule.
        /// The result is UError.HasErrors(), so earlier messages also make it true.
        /// </summary>
        public override bool IsInvalid(EnderecoCobranca pEntity)
        {
            validator.That(pEntity.Numero, "Número").Not().IsEmpty("A descrição da formação é obrigatória.");
            validator.That(pEntity.Cep, "Cep").Not().IsEmpty("O Cep do endereço é obrigatória.");
            validator.That(pEntity.Bairro, "Bairro").Not().IsEmpty("O Bairro do endereço é obrigatória.");
            validator.That(pEntity.Cidade, "Cidade").Not().IsEmpty("A cidade do endereço é obrigatória.");
            validator.That(pEntity.Estado, "Estado").Not().IsEmpty("O Estado do endereço é obrigatória.");
            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

    }
}
