/*
 * Links an annuity to card beneficiaries and records which link is the active one.
 * BeneficiariosCartaoAnuidadeSave reads the annuity's links and then takes one of three paths. It
 * adds the first link, or turns off the current active link and adds a new one, or sets
 * StatusAtivo on the existing links so that only the chosen pair is true. Add and AddById stamp
 * the creation time and mark the link active before saving. Errors are gathered in UError, and
 * UMessage turns them into the reply string.
 */
using Business.Utils;
using System;
using System.Linq;
using Data;
using Data.Entities.Anuidade;
using TNValidate;

namespace Business
{
    public class RepBeneficiariosCartaoAnuidade : Repositories.GenericRepository<BeneficiariosCartaoAnuidade>
    {
        private Validator Validator;

        public RepBeneficiariosCartaoAnuidade(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiariosCartaoAnuidade GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        /// <summary>
        /// Returns an unexecuted query; the save method calls ToList on it before changing the
        /// rows.
        /// </summary>
        public IQueryable<BeneficiariosCartaoAnuidade> GetListBeneficiariosCartaoByAnuidadeId(int anuidadeId)
        {
            return Where(x => x.AnuidadeId == anuidadeId);
        }

        /// <summary>
        /// Only the ids are set here; Add supplies DataCadastro and StatusAtivo.
        /// </summary>
        public string AddBeneficiarioCartaoAnuidade(int anuidadeId, int beneficiarioCartaoId)
        {
            BeneficiariosCartaoAnuidade benefBoleto = new BeneficiariosCartaoAnuidade();
            benefBoleto.AnuidadeId = anuidadeId;
            benefBoleto.BeneficiarioCartaoId = beneficiarioCartaoId;
            Add(benefBoleto);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Cartão da Anuidade adicionado com sucesso");
        }

        public override void Add(BeneficiariosCartaoAnuidade pEntity)
        {
            // Only a null entity is rejected here, and any save failure is stored in UError
            // instead of being thrown.
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Cartão da Anuidade.");
                return;
            }
            try
            {
                // Each new link starts active, with the current local time as its creation date.
                pEntity.DataCadastro = DateTime.Now;
                pEntity.StatusAtivo = true;
                base.Add (pEntity);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        public void AddById(BeneficiariosCartaoAnuidade beneficiariosCartao)
        {
            if (beneficiariosCartao == null)
            {
                UError.AddMessage("BeneficiariosBoletoAnuidade inválido");
                return;
            }
            // Every non-positive id is reported before the method returns, so one call can log
            // both messages.
            if (beneficiariosCartao.AnuidadeId <= 0)
                UError.AddMessage("AnuidadeId inválido");
            if (beneficiariosCartao.BeneficiarioCartaoId <= 0)
                UError.AddMessage("BeneficiarioCartaoId inválido");
            // The save is skipped when either id is not positive, so only the messages above are
            // left in UError.
            if (beneficiariosCartao.AnuidadeId <= 0 || beneficiariosCartao.BeneficiarioCartaoId <= 0)
                return;

            try
            {
                beneficiariosCartao.DataCadastro = DateTime.Now;
                beneficiariosCartao.StatusAtivo = true;
                base.Add(beneficiariosCartao);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage("Ocorreu um erro inesperado: " + e.Message);
            }
        }

        public BeneficiariosCartaoAnuidade GetBeneficiarioCartaoAnuidade(int anuidadeId, int beneficiarioCartaoId)
        {
            return Single(x => x.AnuidadeId == anuidadeId && x.BeneficiarioCartaoId == beneficiarioCartaoId);
        }

        /// <summary>
        /// Example for annuity 7 with links to beneficiaries 4 (active) and 9. Calling with 9 sets
        /// 4 false and 9 true in the loop. Calling with 12 turns off link 4 and adds link 12 as
        /// active. For an annuity with no links, the new link is just added as active.
        /// </summary>
        public string BeneficiariosCartaoAnuidadeSave(int anuidadeId, int beneficiarioCartaoId)
        {
            // Non-positive ids are rejected with a Fault reply before any query runs; a later
            // exception produces an Error reply instead.
            if (anuidadeId <= 0 || beneficiarioCartaoId <= 0)
            {
                return UMessage.SendMessage("É obrigatório informar os dados do Beneficiário de Cartao da Anuidade.", UMessageType.Fault);
            }

            try
            {
                // Loaded once into a list, so the loop changes materialized entities.
                var benefCartaoAnuidade = GetListBeneficiariosCartaoByAnuidadeId(anuidadeId).ToList();
                if (!benefCartaoAnuidade.Any())
                {
                    AddBeneficiarioCartaoAnuidade(anuidadeId, beneficiarioCartaoId);
                }
                else
                {
                    if (GetBeneficiarioCartaoAnuidade(anuidadeId, beneficiarioCartaoId) == null)
                    {
                        // Turns off the current active link first, because the link added next is
                        // always created active.
                        UpdateStatusAtualParaFalse(anuidadeId);
                        AddBeneficiarioCartaoAnuidade(anuidadeId, beneficiarioCartaoId);
                    }
                    else
                    {
                        foreach (var benefPas in benefCartaoAnuidade)
                        {
                            // The chosen pair becomes active and every other link of the annuity
                            // becomes inactive.
                            if (benefPas.BeneficiarioCartaoId == beneficiarioCartaoId && benefPas.AnuidadeId == anuidadeId)
                            {
                                benefPas.StatusAtivo = true;
                            }
                            else
                            {
                                benefPas.StatusAtivo = false;
                            }
                            // Every link is saved separately, so links handled before an exception
                            // stay saved.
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

            // Add stores its failures in UError instead of throwing, so they are read here.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }
            return UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        /// <summary>
        /// A null lookup result means the annuity has no active link, and then nothing is changed.
        /// </summary>
        public void UpdateStatusAtualParaFalse(int anuidadeId)
        {
            var beneficiariosCarteira = Single(x => x.StatusAtivo == true && x.AnuidadeId == anuidadeId);
            if (beneficiariosCarteira != null)
            {
                beneficiariosCarteira.StatusAtivo = false;
                Update(beneficiariosCarteira);
                SaveChanges();
            }
        }

        /// <summary>
        /// Both ids must exceed 0. UError.HasErrors() is returned, so messages already in UError
        /// also make this true.
        /// </summary>
        public override bool IsInvalid(BeneficiariosCartaoAnuidade pEntity)
        {
            Validator.That(pEntity.AnuidadeId, "AnuidadeId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiarioCartaoId, "BeneficiarioCartaoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }
    }
}
