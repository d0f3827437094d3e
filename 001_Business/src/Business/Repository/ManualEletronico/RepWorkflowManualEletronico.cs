/*
 * Records workflow entries attached to an electronic-manual file and lists them by that file's id.
 * AddWorkflowManualEletronico calls the overridden Add, which validates, stamps the registration
 * time and saves. Errors are collected in UError and turned into a result text by UMessage.
 */
using System;
using System.Linq;
using Data;
using Data.Entities.ManualEletronico;
using TNValidate;
using Business.Utils;
using Business.Repositories;


namespace Business
{
    public class RepWorkflowManualEletronico : GenericRepository<WorkflowManualEletronico>
    {
        #region Properties

        /// <summary>
        /// A Portuguese-language validator, built once and reused for every IsInvalid call on this
        /// instance.
        /// </summary>
        Validator Validator;

        #endregion

        #region Constructor

        public RepWorkflowManualEletronico(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #endregion

        #region Business Methods

        public WorkflowManualEletronico GetWorkflowManualEletronicoById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<WorkflowManualEletronico> GetListArquivoManualEletronico(int arquivoManualEletronicoId)
        {
            // Returns the workflow entries of one file, matched only by ArquivoManualEletronicoId.
            return Where(x => x.ArquivoManualEletronicoId == arquivoManualEletronicoId);
        }

        public string AddWorkflowManualEletronico(WorkflowManualEletronico pEntity)
        {
            Add(pEntity);

            // Add reports failures only through UError, so that collection decides which message
            // is returned.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("WorkflowManualEletronico adicionado com sucesso");
        }

        public override void Add(WorkflowManualEletronico pEntity)
        {
            // A null entity skips IsInvalid through short-circuiting. Either case adds the generic
            // message and returns before saving.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o WorkflowManualEletronico.");
                return;
            }

            try
            {
                // The registration time is always set here, replacing any caller value.
                pEntity.DataCadastro = DateTime.Now;

                base.Add(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public override bool IsInvalid(WorkflowManualEletronico pEntity)
        {
            // The only rule is a positive file id, so an entry whose id is 0 or negative is
            // rejected.
            Validator.That(pEntity.ArquivoManualEletronicoId, nameof(pEntity.ArquivoManualEletronicoId)).IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // Any message already in UError, not only this validator's, makes the entity count as
            // invalid.
            return UError.HasErrors();
        }

        #endregion

    }
}
