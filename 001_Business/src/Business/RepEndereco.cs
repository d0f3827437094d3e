/*
 * Maintains user addresses: counting per user, bulk removal, checks on required fields, finding an
 * address's owner and fetching the billing address. EnderecoRemove refuses a deletion that would
 * leave the owner with no address. The owner is taken from the first id in the list.
 * GetEnderecoDeCobrancaByUsuarioId returns a new, empty Endereco instead of null.
 */
using Data;
using Business.Repositories;
using Business.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TNValidate;
using LinqKit;
using Data.Entities;

namespace Business
{
    public class RepEndereco : GenericRepository<Endereco>
    {
        TNValidate.Validator validator;

        public RepEndereco(SgunEntities context) : base(context)
        {
            validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);          
        }

        /// <summary>
        /// Retorna o total de registros de um determinado usuário
        /// </summary>
        /// <param name="usuarioId"></param>
        /// <returns></returns>
        public int TotalRegistros(int usuarioId)
        {
            // Counts through the Usuario navigation property, so it matches on the owner's id.
            return Where(x => x.Usuario.Id == usuarioId).Count();
        }

        /// <summary>
        /// Remove diversos endereços
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public bool DeleteRange(IEnumerable<int> listIds)
        {
            try
            {
                // The matching addresses are marked for deletion and written by one SaveChanges;
                // exception text goes to UError and the method returns false.
                var obj = Where(x => listIds.Contains(x.Id));

                obj.ForEach(Delete);

                SaveChanges();

                return true;
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Remove uma lista de Enderecos
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public string EnderecoRemove(IEnumerable<int> listIds)
        {
            // Only the owner of the first id is looked up, and First throws on an empty list.
            int usuarioId = ObterUsuarioId(listIds.First());

            // Allowed only if the owner keeps an address outside the list. With addresses 5 and 6,
            // removing {5} passes, while removing {5, 6} is refused.
            if (!Any(x => x.Usuario.Id == usuarioId && !listIds.Contains(x.Id)))
                return UMessage.SendMessage("Não é possível excluir o único registro de endereço relacionado a este usuário.", UMessageType.Fault);
            try
            {
                var obj = Where(x => listIds.Contains(x.Id));

                obj.ForEach(Delete);

                SaveChanges();

                return UMessage.SendSuccess("Lista de endereço removida com sucesso");
            }
            catch (Exception e)
            {
                return UMessage.SendMessage(e.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// Number, postal code, neighbourhood, city and state must all be non-empty. Failures are
        /// copied into UError, and the result reflects every message there.
        /// </summary>
        public override bool IsInvalid(Endereco pEntity)
        {
            validator.That(pEntity.Numero, "Número").Not().IsEmpty("A descrição da formação é obrigatória.");
            validator.That(pEntity.Cep, "Cep").Not().IsEmpty("O Cep do endereço é obrigatória.");
            validator.That(pEntity.Bairro, "Bairro").Not().IsEmpty("O Bairro do endereço é obrigatória.");
            validator.That(pEntity.Cidade, "Cidade").Not().IsEmpty("A cidade do endereço é obrigatória.");
            validator.That(pEntity.Estado, "Estado").Not().IsEmpty("O Estado do endereço é obrigatória.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Obtém o id do usuário pelo id do endereço
        /// </summary>
        /// <param name="enderecoId"></param>
        /// <returns></returns>
        public int ObterUsuarioId(int enderecoId)
        {
            // Usuario is included so its Id can be read from the single matching address.
            return Include(new[] { "Usuario" }).Single(x => x.Id == enderecoId).Usuario.Id;
        }

        /// <summary>
        /// Retorna o endereco de cobranca (caso não tenha retornar um vazio)
        /// </summary>
        /// <param name="usuarioId"></param>
        /// <returns>caso não tenha retornar um vazio</returns>
        public Endereco GetEnderecoDeCobrancaByUsuarioId(int usuarioId)
        {
            Endereco empty = new Endereco();

            // An id of zero or less skips the query. No billing address yields the empty Endereco
            // through ??, while more than one billing address makes SingleOrDefault throw.
            return usuarioId <= 0 ? empty : Include(new[] { "Usuario" }).SingleOrDefault(x => x.DeCobranca && x.Usuario.Id == usuarioId) ?? empty; ;
        }
    }
}
