/*
 * Removes e-mail records in bulk and validates that an e-mail has a description. DeleteRange
 * reports its outcome as a bool and records exception text in UError. EmailRemove turns that
 * outcome into a UMessage string by checking UError.
 */
using Data;
using Business.Repositories;
using Business.Utils;
using System;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq;
using TNValidate;
using LinqKit;
using Data.Entities;

namespace Business
{
    public class RepEmail : GenericRepository<Email>
    {
        TNValidate.Validator validator;

        public RepEmail(SgunEntities context)
            : base(context)
        {
            validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Remove diversos e-mails
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public bool DeleteRange(IEnumerable<int> listIds)
        {
            try
            {
                // The matching e-mails are marked for deletion and written by one SaveChanges; an
                // empty list deletes nothing and returns true.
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
        /// Remove uma lista de e-mails
        /// </summary>
        /// <param name="listIds"></param>
        /// <returns></returns>
        public string EmailRemove(IEnumerable<int> listIds)
        {

            this.DeleteRange(listIds);

            // Success is decided from UError, not from DeleteRange's return value, so any message
            // already in UError also yields the error response.
            if (!UError.HasErrors())
                return UMessage.SendSuccess("Lista de e-mails removida com sucesso");

            return UMessage.SendErrors();
        }

        public override bool IsInvalid(Email pEntity)
        {
            // A blank description adds the message to UError and makes the result true.
            validator.That(pEntity.Descricao, "Descricao").Not().IsEmpty("A descrição do email é obrigatória.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });
            }

            return UError.HasErrors();
        }
    }
}
