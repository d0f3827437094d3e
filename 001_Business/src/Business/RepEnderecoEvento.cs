/*
 * Repository for event addresses, with lookup by id, required-field validation and an update that
 * saves at once. Errors from validation and from saving are recorded in Utils.UError rather than
 * thrown.
 */
using Data;
using Data.Entities.Evento;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepEnderecoEvento : Repositories.GenericRepository<Data.Entities.Evento.EnderecoEvento>
    {
        /// <summary>
        /// Created once per repository and reused by every IsInvalid call; nothing here resets it
        /// between calls.
        /// </summary>
        private Validator validator;
        public RepEnderecoEvento(SgunEntities context) : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public EnderecoEvento GetById(int id)
        {
            return Single(x => x.Id == id);
        }


        /// <summary>
        /// Numero, Cep, Bairro, Cidade and Estado must be non-empty; the result reflects all of
        /// UError's messages, not only these.
        /// </summary>
        public override bool IsInvalid(EnderecoEvento pEntity)
        {
            validator.That(pEntity.Numero, "Número").Not().IsEmpty("A descrição da formação é obrigatória.");
            validator.That(pEntity.Cep, "Cep").Not().IsEmpty("O Cep do endereço é obrigatória.");
            validator.That(pEntity.Bairro, "Bairro").Not().IsEmpty("O Bairro do endereço é obrigatória.");
            validator.That(pEntity.Cidade, "Cidade").Not().IsEmpty("A cidade do endereço é obrigatória.");
            validator.That(pEntity.Estado, "Estado").Not().IsEmpty("O Estado do endereço é obrigatória.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error =>
                {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }

            return Utils.UError.HasErrors();
        }

        /// <summary>
        /// Saves immediately after marking the update; a failing save becomes a UError message, so
        /// callers must check UError instead of catching.
        /// </summary>
        public override void Update(EnderecoEvento pEntity)
        {
            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception e)
            {

                Utils.UError.AddMessage(e.Message);
            }
        }
    }
}
