/*
 * Keeps the boleto beneficiary linked to each event, where an event can hold several links but
 * only one is meant to be active. Every write saves to the database at once, and failures become
 * messages in UError instead of exceptions. The public methods turn that error state into a result
 * string through UMessage, so callers read the returned text rather than catching anything.
 * BeneficiariosBoletoEventoSave is the main entry point: it adds the first link, switches to a new
 * beneficiary, or updates the existing rows, depending on what is stored for the event.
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
    public class RepBeneficiariosBoletoEvento : GenericRepository<BeneficiariosBoletoEvento>
    {
        /// <summary>
        /// Created once per repository in Portuguese and used only by IsInvalid.
        /// </summary>
        private Validator Validator;
        public RepBeneficiariosBoletoEvento(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public BeneficiariosBoletoEvento GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<BeneficiariosBoletoEvento> GetBeneficiariosBoletoEventoByEventoId(int eventoId)
        {
            return Where(x => x.EventoId == eventoId);
        }

        /// <summary>
        /// Expects one active row per event; BeneficiariosBoletoEventoSave turns off the current
        /// active row before activating or adding another.
        /// </summary>
        public BeneficiariosBoletoEvento GetAtivoByEventoId(int eventoId)
        {
            return Single(x => x.EventoId == eventoId && x.StatusAtivo == true);
        }

        public BeneficiariosBoletoEvento GetBeneficiarioBoletoEvento(int eventoId, int beneficiarioBoletoId)
        {
            return Single(x => x.EventoId == eventoId && x.BeneficiarioBoletoId == beneficiarioBoletoId);
        }
       
        /// <summary>
        /// New links start active and are stamped with the local time. Add persists them
        /// immediately, and the result string depends on what is in UError after the save.
        /// </summary>
        public string AddBeneficiarioBoletoEvento(int eventoId, int beneficiarioBoletoId, int desconto)
        {
            var entidade = new BeneficiariosBoletoEvento();

            entidade.DataCadastro = DateTime.Now;
            entidade.StatusAtivo = true;
            entidade.EventoId = eventoId;
            entidade.BeneficiarioBoletoId = beneficiarioBoletoId;
            entidade.Desconto = desconto;
            Add(entidade);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Boleto do Evento adicionado com sucesso");
        }

        /// <summary>
        /// A null entity, or an exception from base.Add or SaveChanges, is recorded in UError
        /// rather than thrown, so callers must check UError.HasErrors afterwards.
        /// </summary>
        public override void Add(BeneficiariosBoletoEvento pEntity)
        {
            if (pEntity == null)
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Boleto do Evento.");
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

        public string BeneficiariosBoletoEventoRemove(IEnumerable<int> listIds)
        {
            try
            {
                // With an empty id list the database is not touched, yet a success message is
                // returned.
                if (!listIds.Any()) return UMessage.SendSuccess("Não foi informado o Beneficiário do boleto para ser Removido. Operação não executada.");

                // Loads the matching rows first, deletes each one and then saves once for the
                // whole batch; ids with no row are ignored.
                var listToRemove = Where(x => listIds.Contains(x.Id)).ToList();
                listToRemove.ForEach(Delete);

                SaveChanges();

                return UMessage.SendSuccess("Lista de BeneficiariosBoletoEvento removida com sucesso");
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }
        }

        public string BeneficiariosBoletoEventoSave(int eventoId, int beneficiarioBoletoId, int desconto)
        {
            // A zero or negative id is recorded as an error and the method returns before any
            // query runs.
            if (eventoId <= 0 || beneficiarioBoletoId <= 0)
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Boleto do Evento.");
            }

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }
                        
            try
            {
                // Buscando o Beneficiário de Boleto do Evento do banco
                var beneficiariosBoletoEvento = GetBeneficiariosBoletoEventoByEventoId(eventoId).ToList();

                // Caso o add inicial venha null, chamo a ação pra adicionar
                if (beneficiariosBoletoEvento.Any() == false)
                {
                    // First link for the event: it is added as active and the method returns
                    // straight away.
                    AddBeneficiarioBoletoEvento(eventoId, beneficiarioBoletoId, desconto);

                    if (UError.HasErrors())
                    {
                        return UMessage.SendErrors();
                    }

                    return UMessage.SendSuccess("Alterações efetuadas com Sucesso");
                }

                // Se o Benficiário desse Evento não for o informado, ou seja alteração
                if (GetBeneficiarioBoletoEvento(eventoId, beneficiarioBoletoId) == null)
                {
                    // busca o que estiver, status true para bloquear.
                    UpdateStatusAtualParaFalse(eventoId);
                    // The previously active row has already been switched off, so the new link
                    // becomes the only active one.
                    AddBeneficiarioBoletoEvento(eventoId, beneficiarioBoletoId, desconto);
                    return UError.HasErrors() ? UMessage.SendErrors() : UMessage.SendSuccess("Alterações efetuadas com Sucesso");
                }
                // caso contrario, são do mesmo beneficiário e evento, ou seja, ajustar o valor e status
                else
                {
                    // Example: event 5 has rows for beneficiaries 3 (active) and 9 (inactive).
                    // Saving beneficiary 9 with desconto 10 sets row 3 inactive and row 9 active,
                    // and both rows get desconto 10.
                    foreach (var beneficiarioEvento in beneficiariosBoletoEvento)
                    {
                        beneficiarioEvento.StatusAtivo = (beneficiarioEvento.BeneficiarioBoletoId == beneficiarioBoletoId && beneficiarioEvento.EventoId == eventoId) ? true : false;
                        // The discount is written to every row of the event, not only to the
                        // matching one.
                        beneficiarioEvento.Desconto = desconto;

                        Update(beneficiarioEvento);

                        // Each row is saved on its own inside the loop, so an exception partway
                        // through leaves the earlier rows already stored.
                        SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                return UMessage.SendMessage(ex.Message, UMessageType.Error);
            }

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        
        private void UpdateStatusAtualParaFalse(int eventoId)
        {
            //busca pra verificar o atual 
            var beneficiarioBoletoPorEvento = Single(x => x.StatusAtivo == true && x.EventoId == eventoId);

            // When no active row exists for the event, nothing is changed.
            if (beneficiarioBoletoPorEvento != null)
            {
                beneficiarioBoletoPorEvento.StatusAtivo = false;
                Update(beneficiarioBoletoPorEvento);
                SaveChanges();
            }
        }

        /// <summary>
        /// Returns UError.HasErrors, so errors recorded earlier in the same request also make the
        /// entity count as invalid.
        /// </summary>
        public override bool IsInvalid(BeneficiariosBoletoEvento pEntity)
        {
            Validator.That(pEntity.EventoId, "EventoId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiarioBoletoId, "BeneficiarioBoletoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }

        /// <summary>
        /// A true result means the list is invalid. Both an empty list and any non-positive
        /// BeneficiarioBoletoId add a message to UError.
        /// </summary>
        public bool ValidateBeneficiariosBoletoEvento(IList<BeneficiariosBoletoEvento> list)
        {
            if (list == null || list.Count == 0)
            {
                UError.AddMessage("Nenhum beneficiário boleto foi selecionado. Ao menos um beneficiário boleto é obrigatório.");
                return true;
            }

            if (list.Any(beneficiario => beneficiario.BeneficiarioBoletoId <= 0))
            {
                UError.AddMessage("Um ou mais beneficiários boleto são inválidos.");
                return true;
            }

            return false;
        }
    }
}
