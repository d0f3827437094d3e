/*
 * Removes Formacao records by id and validates their year, description and type. FormacaoRemove
 * delegates to DeleteRange and turns its boolean result into either UError's messages or a success
 * message.
 */
using Business.Utils;
using Data;
using System;
using System.Linq;
using Business.Repositories;
using System.Collections.Generic;
using TNValidate;
using Data.Entities;
using LinqKit;

namespace Business
{
    public class RepFormacao : GenericRepository<Formacao>
    {
        private Validator validator;


        public RepFormacao(SgunEntities context)
            : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public string FormacaoRemove(IEnumerable<int> listIds)
        {
            if (!DeleteRange(listIds))
            {
                return UMessage.SendErrors();
            }
            return UMessage.SendSuccess("Lista de formação removida com sucesso");
        }

        public bool DeleteRange(IEnumerable<int> listIds)
        {
            try
            {
                // Matching rows are deleted one by one and saved with a single SaveChanges. An
                // empty or unmatched id list deletes nothing and still returns true.
                Where(x => listIds.Contains(x.Id)).ForEach(Delete);
                SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                // The exception text is kept in UError so FormacaoRemove can return it through
                // SendErrors.
                UError.AddMessage(ex.Message);
                return false;
            }
        }

        public override bool IsInvalid(Formacao pEntity)
        {
            // Ano must be non-zero and Descricao and Tipo non-empty; failures carry the custom
            // messages into UError.
            validator.That(pEntity.Ano, "Ano")
                .Not().IsZero(errorMessage: "O ano da formação é obrigatório.");
           
            validator.That(pEntity.Descricao, "Descricao")
                .Not().IsEmpty(errorMessage: "A descrição da formação é obrigatória.");

            validator.That(pEntity.Tipo, "Tipo")
                .Not().IsEmpty(errorMessage: "O tipo da formação é obrigatório.");
           
            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }
    }
}
