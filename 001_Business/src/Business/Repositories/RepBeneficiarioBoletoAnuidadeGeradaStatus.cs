/*
 * Keeps, per AnuidadeGerada, a set of BeneficiarioBoletoAnuidadeGeradaStatus rows that link it to
 * beneficiaries, with StatusAtivo marking the current one. Lookups use the inherited Single and
 * Where, or search the AnuidadeGerada navigation collection in memory. Writes go through Add or
 * AddById, which check the two ids, then call base.Add and SaveChanges at once, and report
 * problems by adding messages to Utils.UError instead of throwing.
 * BeneficiarioBoletoAnuidadeGeradaStatusSave is the switching entry point: it creates the first
 * row, or deactivates the active row and adds a new one, or flips StatusAtivo across the existing
 * rows. Callers read the outcome from the strings built by Utils.UMessage.
 */
using Data;
using Data.Entities;
using Data.Entities.Anuidade;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepBeneficiarioBoletoAnuidadeGeradaStatus : Repositories.GenericRepository<BeneficiarioBoletoAnuidadeGeradaStatus>
    {
        /// <summary>
        /// Created once in the constructor and reused by every IsInvalid call on this repository
        /// instance.
        /// </summary>
        private Validator Validator;

        public RepBeneficiarioBoletoAnuidadeGeradaStatus(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiarioBoletoAnuidadeGeradaStatus GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Filters on both the parent id and the StatusAtivo value, so passing true asks for the
        /// active row of that AnuidadeGerada.
        /// </summary>
        public BeneficiarioBoletoAnuidadeGeradaStatus GetByAnuidadeGeradaId(int anuidadeGeradaId, bool statusAtivo)
        {
            return Single(x => x.AnuidadeGeradaId == anuidadeGeradaId && x.StatusAtivo == statusAtivo);
        }

        /// <summary>
        /// Searches the BeneficiariosBoletoAnuidadeGeradaStatus collection already on
        /// anuidadeGerada instead of querying by id. It yields null when no row has the requested
        /// StatusAtivo, and anuidadeGerada itself must not be null.
        /// </summary>
        public BeneficiarioBoletoAnuidadeGeradaStatus GetByAnuidadeGerada(AnuidadeGerada anuidadeGerada, bool statusAtivo)
        {
            return anuidadeGerada.BeneficiariosBoletoAnuidadeGeradaStatus.FirstOrDefault(x => x.StatusAtivo == statusAtivo);
        }

        /// <summary>
        /// Returns a deferred query, so callers that change rows materialise it first, as
        /// BeneficiarioBoletoAnuidadeGeradaStatusSave does with ToList.
        /// </summary>
        public IQueryable<BeneficiarioBoletoAnuidadeGeradaStatus> GetListByAnuidadeGeradaId(int anuidadeGeradaId)
        {
            return Where(x => x.AnuidadeGeradaId == anuidadeGeradaId);
        }

        /// <summary>
        /// Builds a row that is already marked active and hands it to Add. The result string
        /// depends on the shared Utils.UError state after Add, so an error recorded earlier in the
        /// same flow also yields an error result here.
        /// </summary>
        public string AddBeneficiarioBoletoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioBoletoAnuidadeId)
        {
            var beneficiarioBoletoAnuidadeGeradaStatus = new BeneficiarioBoletoAnuidadeGeradaStatus();
            beneficiarioBoletoAnuidadeGeradaStatus.AnuidadeGeradaId = anuidadeGeradaId;
            beneficiarioBoletoAnuidadeGeradaStatus.BeneficiariosBoletoAnuidadeId = beneficiarioBoletoAnuidadeId;
            beneficiarioBoletoAnuidadeGeradaStatus.StatusAtivo = true;
            Add(beneficiarioBoletoAnuidadeGeradaStatus);

            if (Utils.UError.HasErrors())
            {
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Inclusão realizada com sucesso");
        }

        /// <summary>
        /// Persists only when the entity is non-null and IsInvalid reports no errors. On success,
        /// base.Add and SaveChanges run straight away. A thrown exception becomes a message in
        /// Utils.UError, so the caller learns of it through the error state and not through an
        /// exception.
        /// </summary>
        public override void Add(BeneficiarioBoletoAnuidadeGeradaStatus pEntity)
        {
            // IsInvalid returns the shared error state, so any message already in Utils.UError
            // also lands in this branch and blocks the insert.
            if (pEntity == null || IsInvalid(pEntity))
            {
                Utils.UError.AddMessage("É obrigatório informar o Id da AnuidadeGerada e do BeneficiárioBoletoAnuidade.");
                return;
            }

            if (pEntity.BeneficiariosBoletoAnuidadeId == 0)
            {
                Utils.UError.AddMessage("É obrigatório informar o Beneficiário de Boleto da Anuidade.");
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
        public void AddById(BeneficiarioBoletoAnuidadeGeradaStatus pEntity)
        {
            // Unlike Add, this skips IsInvalid and checks the ids directly, returning at the first
            // failure. It forces StatusAtivo to true and leaves the other rows of the same
            // AnuidadeGerada untouched.
            if (pEntity == null)
            {
                Utils.UError.AddMessage("BeneficiarioBoletoAnuidadeGeradaStatus inválido");
                return;
            }

            if (pEntity.AnuidadeGeradaId <= 0)
            {
                Utils.UError.AddMessage("AnuidadeGeradaId inválido");
                return;
            }
            if (pEntity.BeneficiariosBoletoAnuidadeId <= 0)
            {
                Utils.UError.AddMessage("BeneficiariosBoletoAnuidadeId inválido");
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
                // The exception text is prefixed so it reaches the caller as an ordinary error
                // message.
                Utils.UError.AddMessage("Ocorreu um erro inesperado: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up the row for one specific pair. BeneficiarioBoletoAnuidadeGeradaStatusSave uses
        /// this result to choose between inserting a new row and reactivating an existing one.
        /// </summary>
        public BeneficiarioBoletoAnuidadeGeradaStatus GetBeneficiarioBoletoAnuidadeGeradaStatus(int anuidadeGeradaId, int beneficiarioBoletoAnuidadeId)
        {
            return Single(x => x.AnuidadeGeradaId == anuidadeGeradaId && x.BeneficiariosBoletoAnuidadeId == beneficiarioBoletoAnuidadeId);
        }

        /// <summary>
        /// In-memory variant over the navigation collection. It yields null when the pair has no
        /// row, and anuidadeGerada must not be null.
        /// </summary>
        public BeneficiarioBoletoAnuidadeGeradaStatus GetBeneficiarioBoletoAnuidadeGeradaStatus(AnuidadeGerada anuidadeGerada, int beneficiarioBoletoAnuidadeId)
        {
            return anuidadeGerada.BeneficiariosBoletoAnuidadeGeradaStatus.FirstOrDefault(x => x.BeneficiariosBoletoAnuidadeId == beneficiarioBoletoAnuidadeId);
        }

        /// <summary>
        /// Makes beneficiarioBoletoAnuidadeId the active choice for anuidadeGeradaId. Example:
        /// parent 7 has rows for beneficiaries 1 (active) and 2. Save(7, 2) finds the pair, so the
        /// loop sets row 1 inactive and row 2 active. Save(7, 3) finds no pair, so active row 1 is
        /// switched off first and then a new active row for 3 is added. Save(9, 3), with no rows
        /// for 9, just adds the row.
        /// </summary>
        public string BeneficiarioBoletoAnuidadeGeradaStatusSave(int anuidadeGeradaId, int beneficiarioBoletoAnuidadeId)
        {
            // Non-positive ids are rejected before any query runs.
            if (anuidadeGeradaId <= 0 || beneficiarioBoletoAnuidadeId <= 0)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
                return Utils.UMessage.SendErrors();
            }

            try
            {
                var beneficiarioBoletoAnuidadeGeradaStatus = GetListByAnuidadeGeradaId(anuidadeGeradaId).ToList();
                if (!beneficiarioBoletoAnuidadeGeradaStatus.Any())
                {
                    AddBeneficiarioBoletoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioBoletoAnuidadeId);
                    Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso");
                }
                else
                {
                    var currentBeneficiarioBoletoAnuidadeGeradaStatus = GetBeneficiarioBoletoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioBoletoAnuidadeId);
                    if (currentBeneficiarioBoletoAnuidadeGeradaStatus == null)
                    {
                        // Deactivation is saved before the insert so that the new row ends up as
                        // the only active one for this parent.
                        UpdateStatusAtualParaFalse(anuidadeGeradaId);
                        AddBeneficiarioBoletoAnuidadeGeradaStatus(anuidadeGeradaId, beneficiarioBoletoAnuidadeId);
                        Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso");
                    }
                    else
                    {
                        // Every row of the parent is updated, not only the changed ones. All of
                        // these changes are written together by the single SaveChanges after the
                        // loop.
                        foreach (var model in beneficiarioBoletoAnuidadeGeradaStatus)
                        {
                            if (model.BeneficiariosBoletoAnuidadeId == beneficiarioBoletoAnuidadeId && model.AnuidadeGeradaId == anuidadeGeradaId)
                            {
                                model.StatusAtivo = true;
                            }
                            else
                            {
                                model.StatusAtivo = false;
                            }
                            Update(model);
                        }
                        SaveChanges();
                        Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from queries or saving become messages, so failures surface through
                // the returned string.
                Utils.UError.AddMessage(ex.Message);
            }

            // The outcome comes from the shared error state, so a message recorded by Add inside
            // the branches turns the result into an error.
            if (Utils.UError.HasErrors())
            {
                return Utils.UMessage.SendErrors();
            }

            return Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        /// <summary>
        /// Clears StatusAtivo on the parent's active row, when one is found, and saves at once.
        /// </summary>
        private void UpdateStatusAtualParaFalse(int anuidadeGeradaId)
        {
            var beneficiarioBoletoAnuidadeGeradaStatus = Single(x => x.StatusAtivo == true && x.AnuidadeGeradaId == anuidadeGeradaId);
            if (beneficiarioBoletoAnuidadeGeradaStatus != null)
            {
                beneficiarioBoletoAnuidadeGeradaStatus.StatusAtivo = false;
                Update(beneficiarioBoletoAnuidadeGeradaStatus);
                SaveChanges();
            }
        }

        /// <summary>
        /// Both ids must be greater than zero, and the validator messages are copied into
        /// Utils.UError. The return value is the whole shared error state, not just this entity's
        /// results.
        /// </summary>
        public override bool IsInvalid(BeneficiarioBoletoAnuidadeGeradaStatus pEntity)
        {
            Validator.That(pEntity.AnuidadeGeradaId, "AnuidadeGeradaId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiariosBoletoAnuidadeId, "BeneficiariosBoletoAnuidadeId").IsGreaterThan(0);
        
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
