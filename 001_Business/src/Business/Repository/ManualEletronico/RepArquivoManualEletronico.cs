/*
 * Keeps file records for an exhibitor's electronic manual and reads them back by id or by
 * exhibitor and event. AddArquivoManualEletronico calls the overridden Add, which validates,
 * stamps the registration time and saves. Validation and save failures are written to the shared
 * UError collection instead of being thrown. The caller then gets an error or success text built
 * by UMessage.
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
    public class RepArquivoManualEletronico : GenericRepository<ArquivoManualEletronico>
    {
        #region Properties

        /// <summary>
        /// Created once per repository with Portuguese messages and reused by every IsInvalid call
        /// on this instance.
        /// </summary>
        Validator Validator;

        #endregion

        #region Constructor

        public RepArquivoManualEletronico(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #endregion

        #region Business Methods

        public ArquivoManualEletronico GetArquivoManualEletronicoById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<ArquivoManualEletronico> GetListArquivoManualEletronico(int eventoId, int expositorId)
        {
            // Both conditions must match: the file's own exhibitor id, and the event id of that
            // exhibitor, reached through the Expositor navigation.
            return Where(x => x.ExpositorId == expositorId && x.Expositor.EventoId == eventoId);
        }

        public string AddArquivoManualEletronico(ArquivoManualEletronico pEntity)
        {
            Add(pEntity);

            // Add returns nothing, so its outcome is read here from UError, where it records both
            // validation and save failures.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("ArquivoManualEletronico adicionado com sucesso");
        }

        public override void Add(ArquivoManualEletronico pEntity)
        {
            // The null test comes first, so IsInvalid, which reads the entity's properties, never
            // runs on null. Either failure adds the generic message and nothing is saved.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o ArquivoManualEletronico.");
                return;
            }

            try
            {
                // Any registration time the caller supplied is replaced with the current local
                // time.
                pEntity.DataCadastro = DateTime.Now;

                base.Add(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                // A failed save ends up as a message in UError rather than an exception for the
                // caller.
                UError.AddMessage(ex.Message);
            }
        }

        public override bool IsInvalid(ArquivoManualEletronico pEntity)
        {
            Validator.That(pEntity.ExpositorId, nameof(pEntity.ExpositorId)).IsGreaterThan(0);
            Validator.That(pEntity.NomeArquivo, nameof(pEntity.NomeArquivo)).Not().IsEmpty("Deve ser informado o Nome do Arquivo.");
            Validator.That(pEntity.PathArquivo, nameof(pEntity.PathArquivo)).Not().IsEmpty("Deve ser informado o local onde o Arquivo será salvo.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // The result reflects UError as a whole, so a message already in it also makes this
            // report invalid.
            return UError.HasErrors();
        }

        #endregion

    }
}
