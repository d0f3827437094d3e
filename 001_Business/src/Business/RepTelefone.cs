/*
 * Removes telephone rows in bulk and validates them, reporting failures through the shared UError
 * list. TelefoneRemove wraps DeleteRange and turns its outcome into a UMessage response string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Data;
using Data.Entities;
using Business.Repositories;
using LinqKit;
using TNValidate;
using Business.Utils;

namespace Business
{
    public class RepTelefone : GenericRepository<Telefone>
    {
        /// <summary>
        /// Created once per repository, so the same validator instance serves every IsInvalid call.
        /// </summary>
        private TNValidate.Validator validator;

        public RepTelefone(SgunEntities context)
            : base(context)
        {
            this.validator = new Validator(ValidationLanguageEnum.Portuguese);
        }


        public string TelefoneRemove(IEnumerable<int> listIds)
        {

            // On failure DeleteRange has already put the exception message into UError, which
            // SendErrors then reports.
            if (!this.DeleteRange(listIds))
                return UMessage.SendErrors();

            return UMessage.SendSuccess("Lista de telefones removida com sucesso!");
        }

        /// <summary>
        /// Ids with no matching row are ignored; an empty list deletes nothing yet still saves and
        /// returns true.
        /// </summary>
        public bool DeleteRange(IEnumerable<int> listIds)
        {
            try
            {
                this.Where(x => listIds.Contains(x.Id)).ForEach(Delete);
                // Deletions are saved in one call after all matches are marked, rather than row by
                // row.
                this.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
                return false;
            }
        }

        public override bool IsInvalid(Telefone pEntity)
        {
            this.validator.That(pEntity.Numero, "Telefone").Not().IsEmpty("O Número do telefone é obrigatório.");
            this.validator.That(pEntity.TelefoneDDD, "TelefoneDDD").Not().IsEmpty("O DDD do telefone é obrigatório.");

            if (this.validator.HasErrors())
            {
                this.validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

    }
}
