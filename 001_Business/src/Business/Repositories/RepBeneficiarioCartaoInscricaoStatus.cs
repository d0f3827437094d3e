/*
 * Tracks which BeneficiariosCartaoEventoId is current for an Inscricao through
 * BeneficiarioCartaoInscricaoStatus rows and their StatusAtivo flag. Add and AddById collect every
 * applicable validation message before deciding, then insert and save immediately, reporting
 * failures through Utils.UError. BeneficiarioCartaoInscricaoStatusSave switches the active row in
 * one of three ways: adding the first row, deactivating the current one before adding another, or
 * flipping StatusAtivo across all rows of the Inscricao. It returns a Utils.UMessage string.
 */
using Data;
using Data.Entities;
using Data.Entities.Evento;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepBeneficiarioCartaoInscricaoStatus : Repositories.GenericRepository<BeneficiarioCartaoInscricaoStatus>
    {
        /// <summary>
        /// Created once and reused by every IsInvalid call on this repository.
        /// </summary>
        private Validator Validator;

        public RepBeneficiarioCartaoInscricaoStatus(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiarioCartaoInscricaoStatus GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Deferred query over all rows of one Inscricao, which the save method materialises before
        /// editing.
        /// </summary>
        public IQueryable<BeneficiarioCartaoInscricaoStatus> GetListByInscricaoId(int inscricaoId)
        {
            return Where(x => x.InscricaoId == inscricaoId);
        }

        /// <summary>
        /// Exact-pair lookup. The save method branches on whether it produces a row.
        /// </summary>
        public BeneficiarioCartaoInscricaoStatus GetBeneficiarioCartaoInscricaoStatus(int inscricaoId, int beneficiarioCartaoEventoId)
        {
            return Single(x => x.InscricaoId == inscricaoId && x.BeneficiariosCartaoEventoId == beneficiarioCartaoEventoId);
        }

        /// <summary>
        /// Creates an active row through Add. The result string depends on the shared error state,
        /// including messages recorded before this call.
        /// </summary>
        public string AddBeneficiarioCartaoInscricaoStatus(int inscricaoId, int beneficiarioCartaoEventoId)
        {
            var beneficiarioCartaoInscricaoStatus = new BeneficiarioCartaoInscricaoStatus();
            beneficiarioCartaoInscricaoStatus.InscricaoId = inscricaoId;
            beneficiarioCartaoInscricaoStatus.BeneficiariosCartaoEventoId = beneficiarioCartaoEventoId;
            beneficiarioCartaoInscricaoStatus.StatusAtivo = true;
            Add(beneficiarioCartaoInscricaoStatus);

            if (Utils.UError.HasErrors())
            {
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Inclusão realizada com sucesso");
        }

        public override void Add(BeneficiarioCartaoInscricaoStatus pEntity)
        {
            // A non-null but invalid entity gets the generic message and then falls through, so
            // the specific checks below can add more messages before the HasErrors return.
            if (pEntity == null || IsInvalid(pEntity))
            {
                Utils.UError.AddMessage("É obrigatório informar o Id da Inscricao e do BeneficiárioCartaoEvento.");
            }

            // Null returns here because the checks below read its properties.
            if (pEntity == null)
                return;

            if (pEntity.BeneficiariosCartaoEventoId == 0)
                Utils.UError.AddMessage("É obrigatório informar o Beneficiário de Cartao da Evento.");

            if (pEntity.InscricaoId == 0)
                Utils.UError.AddMessage("É obrigatório informar a Inscricao.");

            // Any message in the shared error list, new or earlier, prevents the insert.
            if (Utils.UError.HasErrors())
                return;

            try
            {
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                Utils.UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Metodo para salvar apenas pela chave primaria
        /// Os outros metodos necessitam buscar através de navigations properties que possuem um overhead que se evitado melhora a performance
        /// </summary>
        /// <param name="pEntity"></param>
        public void AddById(BeneficiarioCartaoInscricaoStatus pEntity)
        {
            // Both id checks run before returning, so a caller can receive both messages at once.
            // StatusAtivo is then forced to true, and other rows of the Inscricao are left
            // unchanged.
            if (pEntity == null)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
                return;
            }
            if (pEntity.InscricaoId <= 0)
            {
                Utils.UError.AddMessage("InscricaoId inválido");
            }
            if (pEntity.BeneficiariosCartaoEventoId <= 0)
            {
                Utils.UError.AddMessage("BeneficiariosCartaoEventoId inválido");
            }
            if (Utils.UError.HasErrors())
            {
                return;
            }
            try
            {
                pEntity.StatusAtivo = true;
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                Utils.UError.AddMessage("Ocorreu um erro inesperado: " + ex.Message);
            }
        }

        /// <summary>
        /// Example: Inscricao 3 has rows for events 8 (active) and 9. Save(3, 9) finds the pair, so
        /// the loop marks 8 inactive and 9 active. Save(3, 12) finds no pair, so it deactivates 8
        /// and then adds an active row for 12. With no rows for the Inscricao, it only adds.
        /// </summary>
        public string BeneficiarioCartaoInscricaoStatusSave(int inscricaoId, int beneficiarioCartaoEventoId)
        {
            if (inscricaoId <= 0 || beneficiarioCartaoEventoId <= 0)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
                return Utils.UMessage.SendErrors();
            }

            try
            {
                var beneficiarioCartaoInscricaoStatus = GetListByInscricaoId(inscricaoId).ToList();
                if (!beneficiarioCartaoInscricaoStatus.Any())
                {
                    AddBeneficiarioCartaoInscricaoStatus(inscricaoId, beneficiarioCartaoEventoId);
                }
                else
                {
                    var currentBeneficiarioCartaoInscricaoStatus = GetBeneficiarioCartaoInscricaoStatus(inscricaoId, beneficiarioCartaoEventoId);
                    if (currentBeneficiarioCartaoInscricaoStatus == null)
                    {
                        // Deactivation is saved before the insert so that only the new row remains
                        // active.
                        UpdateStatusAtualParaFalse(inscricaoId);
                        AddBeneficiarioCartaoInscricaoStatus(inscricaoId, beneficiarioCartaoEventoId);
                    }
                    else
                    {
                        // Each row of the Inscricao is updated, and SaveChanges runs once per row
                        // inside the loop.
                        foreach (var model in beneficiarioCartaoInscricaoStatus)
                        {
                            if (model.BeneficiariosCartaoEventoId == beneficiarioCartaoEventoId && model.InscricaoId == inscricaoId)
                            {
                                model.StatusAtivo = true;
                            }
                            else
                            {
                                model.StatusAtivo = false;
                            }
                            Update(model);
                            SaveChanges();
                        }
                    }
                }

                // Messages recorded by Add in either insert branch end the method early with the
                // error string.
                if (Utils.UError.HasErrors())
                {
                    return Utils.UMessage.SendErrors();
                }
            }
            catch (Exception ex)
            {
                // On an exception, the error string is returned immediately instead of falling
                // through to the success message.
                Utils.UError.AddMessage(ex.Message);
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        /// <summary>
        /// Turns off StatusAtivo on the Inscricao's active row, if found, and saves at once.
        /// </summary>
        private void UpdateStatusAtualParaFalse(int inscricaoId)
        {
            var beneficiarioCartaoInscricaoStatus = Single(x => x.StatusAtivo == true && x.InscricaoId == inscricaoId);
            if (beneficiarioCartaoInscricaoStatus != null)
            {
                beneficiarioCartaoInscricaoStatus.StatusAtivo = false;
                Update(beneficiarioCartaoInscricaoStatus);
                SaveChanges();
            }
        }

        /// <summary>
        /// Both ids must be greater than zero. The return value is the whole shared error state,
        /// not only this entity's validator results.
        /// </summary>
        public override bool IsInvalid(BeneficiarioCartaoInscricaoStatus pEntity)
        {
            Validator.That(pEntity.InscricaoId, "InscricaoId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiariosCartaoEventoId, "BeneficiariosCartaoEventoId").IsGreaterThan(0);
        
            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }

            return Utils.UError.HasErrors();
        }
    }
}
