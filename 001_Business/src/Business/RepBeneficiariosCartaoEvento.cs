/*
 * Keeps the card beneficiary and installment count linked to each event, and aims to keep only one
 * link active per event. Writes are saved immediately, and failures are gathered in UError. The
 * public methods turn that state into a UMessage result string. BeneficiariosCartaoEventoSave
 * chooses between adding the first link, replacing the active beneficiary, or updating the stored
 * rows. Every path then ends in a single shared error check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.Evento;
using Data.Entities.Financeiro;
using TNValidate;

namespace Business
{
    public class RepBeneficiariosCartaoEvento : GenericRepository<BeneficiariosCartaoEvento>
    {
        private Validator Validator;
        public RepBeneficiariosCartaoEvento(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiariosCartaoEvento GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<BeneficiariosCartaoEvento> GetBeneficiarioCartaoEventoByEventoId(int eventoId)
        {
            return Where(x => x.EventoId == eventoId);
        }

        /// <summary>
        /// Has no empty-list guard: an empty list deletes nothing and still returns the success
        /// message.
        /// </summary>
        public string BeneficiarioCartaoEventoRemove(IEnumerable<int> listIds)
        {
            try
            {
                var listToRemove = Where(x => listIds.Contains(x.Id)).ToList();
                listToRemove.ForEach(Delete);

                SaveChanges();

                return UMessage.SendSuccess("Lista dos Beneficiários de cartão do evento removida com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        /// <summary>
        /// New links start active with the given installment count and are saved at once through
        /// Add.
        /// </summary>
        public string AddBeneficiarioCartaoEvento(int eventoId, int beneficiarioCartaoId, int parcelas)
        {
            var entidade = new BeneficiariosCartaoEvento();

            entidade.DataCadastro = DateTime.Now;
            entidade.StatusAtivo = true;
            entidade.EventoId = eventoId;
            entidade.BeneficiarioCartaoId = beneficiarioCartaoId;
            entidade.Parcelas = parcelas;

            Add(entidade);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Cartao do Evento adicionado com sucesso");
        }

        /// <summary>
        /// A null entity, or an exception from the add or the save, is turned into a UError message
        /// instead of being thrown.
        /// </summary>
        public override void Add(BeneficiariosCartaoEvento pEntity)
        {
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Cartao do Evento.");
                return;
            }

            try
            {
                base.Add(pEntity);

                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public BeneficiariosCartaoEvento GetBeneficiarioCartaoEvento(int eventoId, int beneficiarioCartaoId)
        {
            return Single(x => x.EventoId == eventoId && x.BeneficiarioCartaoId == beneficiarioCartaoId);
        }

        public string BeneficiariosCartaoEventoSave(int eventoId, int beneficiarioCartaoId, int parcelas)
        {
            // Installments must also be positive here. Invalid input returns a Fault message
            // directly, without recording anything in UError.
            if (eventoId <= 0 || beneficiarioCartaoId <= 0 || parcelas <= 0)
            {
                return UMessage.SendMessage("É obrigatório informar os dados do Beneficiário de Cartão do Evento.", UMessageType.Fault);
            }

            try
            {
                // Buscando o Beneficiário de Cartão do Evento do banco
                var beneficiariosCartaoEvento = GetBeneficiarioCartaoEventoByEventoId(eventoId).ToList();

                // Caso o add inicial venha null, chamo a ação pra adicionar
                if (beneficiariosCartaoEvento.Any() == false)
                {
                    // Unlike the boleto flow, no branch returns early; all of them fall through to
                    // the UError check at the end.
                    AddBeneficiarioCartaoEvento(eventoId, beneficiarioCartaoId, parcelas);
                }
                else if (GetBeneficiarioCartaoEvento(eventoId, beneficiarioCartaoId) == null)
                {
                    // Se o Benficiário desse Evento não for o informado, ou seja alteração
                    // busca o que estiver, status true para bloquear.
                    UpdateStatusAtualParaFalse(eventoId);
                    // Runs after the current active row has been switched off, so the newly added
                    // link is the active one.
                    AddBeneficiarioCartaoEvento(eventoId, beneficiarioCartaoId, parcelas);
                }
                else
                {
                    // caso contrario, são do mesmo beneficiário e evento, ou seja, ajustar o valor e status
                    foreach (var beneficiarioEvento in beneficiariosCartaoEvento)
                    {
                        // Only the matching row gets the new installment count and becomes active.
                        // For example, saving card 4 with 3 installments on event 7 updates card
                        // 4's row and only deactivates the others.
                        if (beneficiarioEvento.BeneficiarioCartaoId == beneficiarioCartaoId && beneficiarioEvento.EventoId == eventoId)
                        {
                            beneficiarioEvento.Parcelas = parcelas;
                            beneficiarioEvento.StatusAtivo = true;
                        }
                        else
                            beneficiarioEvento.StatusAtivo = false;

                        Update(beneficiarioEvento);
                        // Saving inside the loop stores each row separately.
                        SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text goes into UError, so it is reported through SendErrors below.
                UError.AddMessage(ex.Message);
            }

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        /// <summary>
        /// Public here, so other code can switch off an event's active card link without adding a
        /// replacement.
        /// </summary>
        public void UpdateStatusAtualParaFalse(int eventoId)
        {
            //busca pra verificar o atual 
            var beneficiarioCartaoPorEvento = Single(x => x.StatusAtivo == true && x.EventoId == eventoId);

            if (beneficiarioCartaoPorEvento != null)
            {
                beneficiarioCartaoPorEvento.StatusAtivo = false;
                Update(beneficiarioCartaoPorEvento);
                SaveChanges();
            }
        }

        /// <summary>
        /// Returns true if any error is present in UError, including errors recorded before this
        /// call.
        /// </summary>
        public override bool IsInvalid(BeneficiariosCartaoEvento pEntity)
        {
            Validator.That(pEntity.EventoId, "EventoId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiarioCartaoId, "BeneficiarioCartaoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// Unlike the boleto version, a null or empty list counts as valid and adds no message;
        /// only a non-positive BeneficiarioCartaoId makes it return true.
        /// </summary>
        public bool ValidateBeneficiariosCartaoEvento(IList<BeneficiariosCartaoEvento> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            if (list.Any(beneficiario => beneficiario.BeneficiarioCartaoId <= 0))
            {
                UError.AddMessage("Um ou mais beneficiários cartão são inválidos.");
                return true;
            }

            return false;
        }
    }
}
