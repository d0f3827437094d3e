/*
 * Repository for CedenteCartao that validates NomePortador and DataVencimentoCartao through the
 * TNValidate Validator. On Add, it keeps only the last four characters of NumeroCartao before
 * passing the entity to the base repository.
 */
using Data;
using Data.Entities.Financeiro;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepCedenteCartao : Repositories.GenericRepository<CedenteCartao>
    {
        private Validator validator;

        public RepCedenteCartao(SgunEntities context)
            : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// NomePortador must not be empty, and the return value is the shared Utils.UError state,
        /// so earlier messages also mark the entity invalid.
        /// </summary>
        public override bool IsInvalid(CedenteCartao pEntity)
        {
            validator.That(pEntity.NomePortador, "NomePortador").Not().IsEmpty();
            validator.That(pEntity.DataVencimentoCartao, "DataVencimentoCartao").IsNotMinMaxValue();

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error =>
                {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }

            return Utils.UError.HasErrors();
        }

        public CedenteCartao GetCedenteCartaoById(int cedenteCartaoId)
        {
            return Single(x => x.Id == cedenteCartaoId);
        }

        public override void Add(CedenteCartao pEntity)
        {
            // Example: a 16-character NumeroCartao such as 1234567812345678 becomes 5678, while
            // null or values of four characters or fewer stay as they are. This override itself
            // neither validates nor saves.
            if (pEntity.NumeroCartao != null && pEntity.NumeroCartao.Length > 4)
                pEntity.NumeroCartao = pEntity.NumeroCartao.Substring(pEntity.NumeroCartao.Length - 4);
            base.Add(pEntity);
        }

    }
}
