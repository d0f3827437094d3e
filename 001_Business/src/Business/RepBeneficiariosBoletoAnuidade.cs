/*
 * Links an annuity to bank-slip beneficiaries and keeps track of which link is active.
 * BeneficiariosBoletoAnuidadeSave is the main entry point. It loads the annuity's links, then
 * either adds a new link, turning off the currently active one first, or sets StatusAtivo across
 * the existing links so that only the chosen pair is true. New links go through Add, which stamps
 * the creation time and marks the link active before saving. Failures are collected in UError and
 * turned into a reply string by UMessage.
 */
using Business.Utils;
using System;
using System.Linq;
using Data;
using Data.Entities.Anuidade;
using TNValidate;

namespace Business
{
    public class RepBeneficiariosBoletoAnuidade : Repositories.GenericRepository<BeneficiariosBoletoAnuidade>
    {
        private Validator Validator;
        
        public RepBeneficiariosBoletoAnuidade(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiariosBoletoAnuidade GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Returns an unexecuted query; the save method calls ToList on it before looping.
        /// </summary>
        public IQueryable<BeneficiariosBoletoAnuidade> GetListBeneficiariosBoletoByAnuidadeId(int anuidadeId)
        {
            return Where(x => x.AnuidadeId == anuidadeId);
        }

        /// <summary>
        /// Only the two ids are set here; Add fills in DataCadastro and StatusAtivo.
        /// </summary>
        public string AddBeneficiarioBoletoAnuidade(int anuidadeId, int beneficiarioBoletoId)
        {
            BeneficiariosBoletoAnuidade benefBoleto = new BeneficiariosBoletoAnuidade();
            benefBoleto.AnuidadeId = anuidadeId;
            benefBoleto.BeneficiarioBoletoId = beneficiarioBoletoId;
            Add(benefBoleto);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Boleto da Anuidade adicionado com sucesso");
        }

        public override void Add(BeneficiariosBoletoAnuidade pEntity)
        {
            // Only null is rejected here, and IsInvalid is not consulted; a failure during saving
            // is caught below and stored in UError.
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Boleto da Anuidade.");
                return;
            }
            try
            {
                // Every link added through this method starts active, with the current local time
                // as its creation date.
                pEntity.DataCadastro = DateTime.Now;
                pEntity.StatusAtivo = true;
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        public void AddById(BeneficiariosBoletoAnuidade beneficiariosBoleto)
        {
            if (beneficiariosBoleto == null)
            {
                UError.AddMessage("BeneficiariosBoletoAnuidade inválido");
                return;
            }
            // Each non-positive id gets its own message, so both can be reported from one call.
            if (beneficiariosBoleto.AnuidadeId <= 0)
                UError.AddMessage("AnuidadeId inválido");
            if (beneficiariosBoleto.BeneficiarioBoletoId <= 0)
                UError.AddMessage("BeneficiarioBoletoId inválido");

            try
            {
                // Stamps the creation time and the active flag the same way Add does.
                beneficiariosBoleto.DataCadastro = DateTime.Now;
                beneficiariosBoleto.StatusAtivo = true;
                base.Add(beneficiariosBoleto);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage("Ocorreu um erro inesperado: " + e.Message);
            }
        }

        public BeneficiariosBoletoAnuidade GetBeneficiarioBoletoAnuidade(int anuidadeId, int beneficiarioBoletoId)
        {
            return Single(x => x.AnuidadeId == anuidadeId && x.BeneficiarioBoletoId == beneficiarioBoletoId);
        }

        /// <summary>
        /// Example for annuity 5 with links to beneficiaries 1 (active) and 2. Calling with 2
        /// reaches the loop and sets 1 false and 2 true. Calling with 3 finds no such pair, so it
        /// turns off link 1 and adds link 3 as active. For an annuity with no links, the new link
        /// is simply added as active.
        /// </summary>
        public string BeneficiariosBoletoAnuidadeSave(int anuidadeId, int beneficiarioBoletoId)
        {
            // Both ids must be positive before any lookup. This reply uses the Fault type, while
            // an exception later produces the Error type.
            if (anuidadeId <= 0 || beneficiarioBoletoId <= 0)
            {
                return UMessage.SendMessage("É obrigatório informar os dados do Beneficiário de Boleto da Anuidade.", UMessageType.Fault);
            }

            try
            {
                // ToList loads the links once, so the loop below changes materialized entities
                // instead of re-running the query.
                var benefBoletoAnuidade = GetListBeneficiariosBoletoByAnuidadeId(anuidadeId).ToList();
                if (!benefBoletoAnuidade.Any())
                {
                    AddBeneficiarioBoletoAnuidade(anuidadeId, beneficiarioBoletoId);
                }
                else
                {
                    if (GetBeneficiarioBoletoAnuidade(anuidadeId, beneficiarioBoletoId) == null)
                    {
                        // The active link is turned off before the new link is added, because Add
                        // always makes the new link active.
                        UpdateStatusAtualParaFalse(anuidadeId);
                        AddBeneficiarioBoletoAnuidade(anuidadeId, beneficiarioBoletoId);
                    }
                    else
                    {
                        // Each link is updated and saved one at a time, so links handled before an
                        // exception are already saved.
                        foreach (var benefPas in benefBoletoAnuidade)
                        {
                            if (benefPas.BeneficiarioBoletoId == beneficiarioBoletoId && benefPas.AnuidadeId == anuidadeId)
                            {
                                benefPas.StatusAtivo = true;
                            }
                            else
                            {
                                benefPas.StatusAtivo = false;
                            }
                            Update(benefPas);
                            SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
            // Add reports its failures through UError instead of throwing, so they are checked
            // here after the try block.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }
            return UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        private void UpdateStatusAtualParaFalse(int anuidadeId)
        {
            // A null result means there is no active link, and then nothing is changed.
            var beneficiariosBoleto = Single(x => x.StatusAtivo == true && x.AnuidadeId == anuidadeId);
            if (beneficiariosBoleto != null)
            {
                beneficiariosBoleto.StatusAtivo = false;
                Update(beneficiariosBoleto);
                SaveChanges();
            }
        }

        /// <summary>
        /// Both ids must be above 0. The result is UError.HasErrors(), so earlier messages in
        /// UError also count.
        /// </summary>
        public override bool IsInvalid(BeneficiariosBoletoAnuidade pEntity)
        {
            Validator.That(pEntity.AnuidadeId, "AnuidadeId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiarioBoletoId, "BeneficiarioBoletoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Returns the link that the save method last marked active for this annuity.
        /// </summary>
        public BeneficiariosBoletoAnuidade GetBeneficiariosBoletoAtivoAnuidade(int anuidadeId)
        {
            return Single(x => x.AnuidadeId == anuidadeId && x.StatusAtivo == true);
        }
    }
}
