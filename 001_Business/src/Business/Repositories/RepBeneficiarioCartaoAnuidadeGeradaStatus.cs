/*
 * Tracks, per AnuidadeGerada, which BeneficiariosCartaoAnuidadeId is current through
 * BeneficiarioCartaoAnuidadeGeradaStatus rows and their StatusAtivo flag. Add and AddById check
 * the two ids, then insert with base.Add and save immediately, recording failures in Utils.UError
 * instead of throwing. BeneficiarioCartaoAnuidadeGeradaStatusSave chooses between three paths:
 * creating the first row, deactivating the active row before adding a new one, or flipping
 * StatusAtivo across the existing rows. It then reports the result as a Utils.UMessage string.
 */
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepBeneficiarioCartaoAnuidadeGeradaStatus : Repositories.GenericRepository<BeneficiarioCartaoAnuidadeGeradaStatus>
    {
        /// <summary>
        /// Created once in the constructor and reused by every IsInvalid call on this instance.
        /// </summary>
        private Validator Validator;

        public RepBeneficiarioCartaoAnuidadeGeradaStatus(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiarioCartaoAnuidadeGeradaStatus GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Returns a deferred query, which BeneficiarioCartaoAnuidadeGeradaStatusSave materialises
        /// with ToList before changing rows.
        /// </summary>
        public IQueryable<BeneficiarioCartaoAnuidadeGeradaStatus> GetListByAnuidadeGeradaId(int anuidadeGeradaId)
        {
            return Where(x => x.AnuidadeGeradaId == anuidadeGeradaId);
        }

        /// <summary>
        /// Builds a row that is already active and passes it to Add. The result string reflects the
        /// shared Utils.UError state, including any message recorded before this call.
        /// </summary>
        public string AddBeneficiarioCartaoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioCartaoAnuidadeId)
        {
            var beneficiarioCartaoAnuidadeGeradaStatus = new BeneficiarioCartaoAnuidadeGeradaStatus();
            beneficiarioCartaoAnuidadeGeradaStatus.AnuidadeGeradaId = anuidadeGeradaId;
            beneficiarioCartaoAnuidadeGeradaStatus.BeneficiariosCartaoAnuidadeId = beneficiarioCartaoAnuidadeId;
            beneficiarioCartaoAnuidadeGeradaStatus.StatusAtivo = true;
            Add(beneficiarioCartaoAnuidadeGeradaStatus);

            if (Utils.UError.HasErrors())
            {
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Inclusão realizada com sucesso");
        }

        /// <summary>
        /// Saves only a non-null entity that passes IsInvalid. base.Add and SaveChanges run
        /// immediately, and an exception is recorded as a message rather than rethrown.
        /// </summary>
        public override void Add(BeneficiarioCartaoAnuidadeGeradaStatus pEntity)
        {
            // IsInvalid returns the shared error state, so a message left by earlier work also
            // blocks this insert.
            if (pEntity == null || IsInvalid(pEntity))
            {
                Utils.UError.AddMessage("É obrigatório informar o Id da AnuidadeGerada e do BeneficiárioCartaoAnuidade.");
                return;
            }

            if (pEntity.BeneficiariosCartaoAnuidadeId == 0)
            {
                Utils.UError.AddMessage("É obrigatório informar o Beneficiário de Cartao da Anuidade.");
                return;
            }

            if (pEntity.AnuidadeGeradaId == 0)
            {
                Utils.UError.AddMessage("É obrigatório informar a Anuidade Gerada.");
                return;
            }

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
        public void AddById(BeneficiarioCartaoAnuidadeGeradaStatus pEntity)
        {
            // Unlike Add, this skips IsInvalid and returns at the first non-positive id. It forces
            // StatusAtivo to true and does not deactivate other rows of the same AnuidadeGerada.
            if (pEntity == null)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
                return;
            }
            if (pEntity.AnuidadeGeradaId <= 0)
            {
                Utils.UError.AddMessage("AnuidadeGeradaId inválido");
                return;
            }
            if (pEntity.BeneficiariosCartaoAnuidadeId <= 0)
            {
                Utils.UError.AddMessage("BeneficiariosCartaoAnuidadeId inválido");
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
        /// Finds the row for one exact pair. The save method branches on whether this lookup
        /// produces a row.
        /// </summary>
        public BeneficiarioCartaoAnuidadeGeradaStatus GetBeneficiarioCartaoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioCartaoAnuidadeId)
        {
            return Single(x => x.AnuidadeGeradaId == anuidadeGeradaId && x.BeneficiariosCartaoAnuidadeId == beneficiarioCartaoAnuidadeId);
        }

        /// <summary>
        /// Example: parent 10 has rows for beneficiaries 4 (active) and 5. Save(10, 4) finds the
        /// pair, so the loop leaves 4 active and 5 inactive and writes both. Save(10, 6) finds no
        /// pair, so it deactivates 4 and inserts an active row for 6. Save(11, 6), with no rows for
        /// 11, only inserts.
        /// </summary>
        public string BeneficiarioCartaoAnuidadeGeradaStatusSave(int anuidadeGeradaId, int beneficiarioCartaoAnuidadeId)
        {
            // Non-positive ids stop here before any query.
            if (anuidadeGeradaId <= 0 || beneficiarioCartaoAnuidadeId <= 0)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
                return Utils.UMessage.SendErrors();
            }

            try
            {
                var beneficiarioCartaoAnuidadeGeradaStatus = GetListByAnuidadeGeradaId(anuidadeGeradaId).ToList();
                if (!beneficiarioCartaoAnuidadeGeradaStatus.Any())
                {
                    AddBeneficiarioCartaoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioCartaoAnuidadeId);
                }
                else
                {
                    var currentBeneficiarioCartaoAnuidadeGeradaStatus = GetBeneficiarioCartaoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioCartaoAnuidadeId);
                    if (currentBeneficiarioCartaoAnuidadeGeradaStatus == null)
                    {
                        // The current active row is switched off and saved before the insert, so
                        // the parent keeps a single active row.
                        UpdateStatusAtualParaFalse(anuidadeGeradaId);
                        AddBeneficiarioCartaoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioCartaoAnuidadeId);
                    }
                    else
                    {
                        // Every row of the parent is rewritten, and SaveChanges runs once per row
                        // inside the loop rather than once at the end.
                        foreach (var model in beneficiarioCartaoAnuidadeGeradaStatus)
                        {
                            if (model.BeneficiariosCartaoAnuidadeId == beneficiarioCartaoAnuidadeId && model.AnuidadeGeradaId == anuidadeGeradaId)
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
            }
            catch (Exception ex)
            {
                // Exceptions become messages, so the caller always gets a string back from this
                // method.
                Utils.UError.AddMessage(ex.Message);
            }

            // Messages recorded by Add in any branch turn the final result into an error string.
            if (Utils.UError.HasErrors())
            {
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        /// <summary>
        /// Clears StatusAtivo on the parent's active row, if one is found, and saves straight away.
        /// </summary>
        private void UpdateStatusAtualParaFalse(int anuidadeGeradaId)
        {
            var beneficiarioCartaoAnuidadeGeradaStatus = Single(x => x.StatusAtivo == true && x.AnuidadeGeradaId == anuidadeGeradaId);
            if (beneficiarioCartaoAnuidadeGeradaStatus != null)
            {
                beneficiarioCartaoAnuidadeGeradaStatus.StatusAtivo = false;
                Update(beneficiarioCartaoAnuidadeGeradaStatus);
                SaveChanges();
            }
        }

        /// <summary>
        /// Both ids must be greater than zero. The return value is the entire shared error state
        /// after the validator messages are copied in.
        /// </summary>
        public override bool IsInvalid(BeneficiarioCartaoAnuidadeGeradaStatus pEntity)
        {
            Validator.That(pEntity.AnuidadeGeradaId, "AnuidadeGeradaId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiariosCartaoAnuidadeId, "BeneficiariosCartaoAnuidadeId").IsGreaterThan(0);
        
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
