/*
 * Repository for BeneficiarioCartao records, looked up by affiliation number, access key or id.
 * AddBeneficiarioCartao and UpdateBeneficiarioCartao call the overridden Add and Update. These
 * check the entity through IsInvalid, save immediately and turn exceptions into UError messages.
 * Each wrapper then returns UMessage.SendErrors or SendSuccess depending on UError.HasErrors().
 */
using System;
using System.Linq;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Global;
using TNValidate;

namespace Business
{
    public class RepBeneficiarioCartao : GenericRepository<BeneficiarioCartao>
    {
        /// <summary>
        /// Created once in the constructor and used by every IsInvalid call on this repository
        /// instance.
        /// </summary>
        private readonly Validator validator;

        public RepBeneficiarioCartao(SgunEntities context)
            : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiarioCartao GetBeneficiarioCartaoByNumeroAfiliacao(int numeroAfiliacao)
        {
            return Single(x => x.NumeroAfiliacao == numeroAfiliacao);
        }

        public BeneficiarioCartao GetBeneficiarioCartaoByChaveAcesso(string chaveAcesso)
        {
            return Single(x => x.ChaveAcesso == chaveAcesso);
        }

        #region AddBeneficiarioCartao
        public string AddBeneficiarioCartao(BeneficiarioCartao beneficiarioCartao)
        {
            Add(beneficiarioCartao);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Cartão adicionado com sucesso");
        }

        public override void Add(BeneficiarioCartao pEntity)
        {
            // A null entity short-circuits before IsInvalid is reached. Null and invalid input
            // both add the same generic message and skip saving.
            if (pEntity == null || (IsInvalid(pEntity)))
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Cartão.");
                return;
            }

            try
            {
                base.Add(pEntity);
                // SaveChanges runs right after the add. Any exception from either call becomes a
                // UError message instead of propagating.
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        #region UpdateBeneficiarioCartao
        public string UpdateBeneficiarioCartao(BeneficiarioCartao beneficiarioCartao)
        {
            Update(beneficiarioCartao);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Cartão alterado com sucesso");
        }

        public override void Update(BeneficiarioCartao pEntity)
        {
            // Same guard as Add: null or invalid input records the generic message and nothing is
            // updated or saved.
            if (pEntity == null || (IsInvalid(pEntity)))
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Cartão.");
                return;
            }

            try
            {
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }
        #endregion

        public override bool IsInvalid(BeneficiarioCartao pEntity)
        {
            validator.That(pEntity.ChaveAcesso, "ChaveAcesso").Not().IsEmpty("A chave de acesso é obrigatório.");
            validator.That(pEntity.Descricao, "Descricao").Not().IsEmpty("A descrição é obrigatório.");
            // ChaveAcesso and Descricao must be non-empty, and NumeroAfiliacao must be above 0, so
            // 0 or -5 fail.
            validator.That(pEntity.NumeroAfiliacao, "NumeroAfiliacao").Not().IsLessThanOrEqual(0, "O Número de Afiliação deve ser maior que 0");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(delegate(ValidatorResult error)
                {
                    UError.AddMessage(error.ValidationMessage);
                });
            }

            // Returns UError.HasErrors(), so messages from earlier operations also mark the entity
            // invalid.
            return UError.HasErrors();
        }

        public BeneficiarioCartao GetById(int beneficiarioCartaoId)
        {
            return Single(x => x.Id == beneficiarioCartaoId);            
        }
    }
}
