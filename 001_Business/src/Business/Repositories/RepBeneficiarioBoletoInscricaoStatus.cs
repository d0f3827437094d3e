/*
 * Manages the rows that link an inscription to a beneficiary-boleto event, each flagged active or
 * inactive. BeneficiarioBoletoInscricaoStatusSave is the main entry. It either adds a new active
 * row through AddBeneficiarioBoletoInscricaoStatus and the Add override, first deactivating the
 * current one, or it flips the flags on existing rows. Add runs IsInvalid and extra id checks,
 * then saves immediately. Errors go to Utils.UError, and outcomes come back as UMessage strings
 * rather than exceptions.
 */
using System;
using System.Linq;
using TNValidate;
using Data;
using Data.Entities.Evento;
using System.Linq.Expressions;

namespace Business
{
    public class RepBeneficiarioBoletoInscricaoStatus : Repositories.GenericRepository<Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus>
    {
        /// <summary>
        /// One validator per repository instance, reused by every IsInvalid call.
        /// </summary>
        private Validator Validator;

        public RepBeneficiarioBoletoInscricaoStatus(SgunEntities context) : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus GetById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus> GetListByInscricaoId(int inscricaoId)
        {
            // Returns a deferred query; it runs only when enumerated.
            return Where(x => x.InscricaoId == inscricaoId);
        }
        public BeneficiarioBoletoInscricaoStatus GetBeneficiarioBoletoInscricaoStatus(int inscricaoId, int beneficiarioBoletoEventoId)
        {
            return Single(x => x.InscricaoId == inscricaoId && x.BeneficiariosBoletoEventoId == beneficiarioBoletoEventoId);
        }
        public int GetBeneficiariosBoletoEventoIdByInscricaoId(int inscricaoId, bool statusAtivo)
        {
            var beneficiarioBoletoInscricaoStatus = Single(x => x.InscricaoId == inscricaoId && x.StatusAtivo == statusAtivo);
            // No matching row gives 0 instead of an id.
            return beneficiarioBoletoInscricaoStatus == null ? 0 : beneficiarioBoletoInscricaoStatus.BeneficiariosBoletoEventoId;
        }

        public int GetBeneficiariosBoletoEventoIdByIncricao(Inscricao inscricao, bool statusAtivo)
        {
            // Filters the already loaded navigation collection in memory; with several matches the
            // first wins, e.g. one active row for event 7 returns 7, and none returns 0.
            var beneficiarioBoletoInscricaoStatus = inscricao.BeneficiariosBoletoInscricaoStatus.FirstOrDefault(x => x.StatusAtivo == statusAtivo);
            return beneficiarioBoletoInscricaoStatus == null ? 0 : beneficiarioBoletoInscricaoStatus.BeneficiariosBoletoEventoId;
        }
        public string AddBeneficiarioBoletoInscricaoStatus(int inscricaoId, int beneficiarioBoletoEventoId)
        {
            var beneficiarioBoletoInscricaoStatus = new BeneficiarioBoletoInscricaoStatus();
            beneficiarioBoletoInscricaoStatus.InscricaoId = inscricaoId;
            beneficiarioBoletoInscricaoStatus.BeneficiariosBoletoEventoId = beneficiarioBoletoEventoId;
            // New rows always start active; deactivating the other rows is the caller's job.
            beneficiarioBoletoInscricaoStatus.StatusAtivo = true;

            Add(beneficiarioBoletoInscricaoStatus);

            // The returned message depends on UError as a whole, so errors recorded before this
            // call also produce the error text.
            return Utils.UError.HasErrors() ? Utils.UMessage.SendErrors() : Utils.UMessage.SendSuccess("Inclusão realizada com sucesso");
        }
        /// <summary>
        /// Each failing check adds its own message; e.g. InscricaoId 0 with event 5 yields the
        /// validator's message, the generic one and the Inscricao one, then returns without saving.
        /// </summary>
        public override void Add(Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus pEntity)
        {
            if (pEntity == null || IsInvalid(pEntity))
            {
                Utils.UError.AddMessage("É obrigatório informar o Id da Inscricao e do BeneficiárioBoletoEvento.");
            }
            if (pEntity.BeneficiariosBoletoEventoId == 0)
            {
                Utils.UError.AddMessage("É obrigatório informar o Beneficiário de Boleto da Evento.");
            }
            if (pEntity.InscricaoId == 0)
            {
                Utils.UError.AddMessage("É obrigatório informar a Inscricao.");
            }
            // Any message already in UError, even from an earlier operation, also blocks the save.
            if (Utils.UError.HasErrors())
            {
                return;
            }

            try
            {
                base.Add(pEntity);
                // Saves at once; a failing save is turned into a UError message.
                SaveChanges();
            }
            catch (Exception e)
            {

                Utils.UError.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Skips IsInvalid and rejects ids of 0 or below directly; the row is forced active and
        /// saved at once, and exceptions are prefixed as unexpected errors.
        /// </summary>
        public void AddById(Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus pEntity)
        {
            if (pEntity == null)
            {
                Utils.UError.AddMessage("Dados informados inválidos.");
            }
            if (pEntity.InscricaoId <= 0)
            {
                Utils.UError.AddMessage("InscricaoId inválido");
            }
            if (pEntity.BeneficiariosBoletoEventoId <= 0)
            {
                Utils.UError.AddMessage("BeneficiariosBoletoEventoId inválido");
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
            catch (Exception e)
            {
                Utils.UError.AddMessage("Ocorreu um erro inesperado: " + e.Message);
            }
           
        }

        public string BeneficiarioBoletoInscricaoStatusSave(Inscricao inscricao, int beneficiarioBoletoEventoId, bool saveChanges = true)
        {
            // A null inscription or an event id of 0 is answered with a Fault message, and nothing
            // changes.
            if (inscricao == null || beneficiarioBoletoEventoId == 0)
            {
                return Utils.UMessage.SendMessage("Dados informados inválidos.", Utils.UMessageType.Fault);
            }
            else
            {
                try
                {
                    // No rows yet: add a first, active one.
                    if (!inscricao.BeneficiariosBoletoInscricaoStatus.Any())
                    {
                        AddBeneficiarioBoletoInscricaoStatus(inscricao.Id, beneficiarioBoletoEventoId);
                    }
                    else if (inscricao.BeneficiariosBoletoInscricaoStatus.SingleOrDefault(x => x.BeneficiariosBoletoEventoId == beneficiarioBoletoEventoId) == null)
                    {
                        // No row for this event yet: the currently active row, if any, is switched
                        // off before the new active row is added, so only the new row stays
                        // active. SingleOrDefault throws when more than one row is active, and the
                        // catch turns that into an Error message.
                        var beneficiarioBoletoInscricaoStatus = inscricao.BeneficiariosBoletoInscricaoStatus.SingleOrDefault(x => x.StatusAtivo);
                        if (beneficiarioBoletoInscricaoStatus != null)
                        {
                            beneficiarioBoletoInscricaoStatus.StatusAtivo = false;
                            Update(beneficiarioBoletoInscricaoStatus);
                        }

                        AddBeneficiarioBoletoInscricaoStatus(inscricao.Id, beneficiarioBoletoEventoId);
                    }
                    else
                    {
                        // A row for this event exists: it becomes active and every other row of
                        // the inscription inactive, e.g. rows for events 3 (active) and 5, called
                        // with 5, end with 3 off and 5 on.
                        foreach (var beneficiarioBoletoInscricaoStatusItem in inscricao.BeneficiariosBoletoInscricaoStatus)
                        {
                            if (beneficiarioBoletoInscricaoStatusItem.BeneficiariosBoletoEventoId == beneficiarioBoletoEventoId && beneficiarioBoletoInscricaoStatusItem.InscricaoId == inscricao.Id)
                            {
                                beneficiarioBoletoInscricaoStatusItem.StatusAtivo = true;

                            }
                            else
                            {
                                beneficiarioBoletoInscricaoStatusItem.StatusAtivo = false;
                            }
                            Update(beneficiarioBoletoInscricaoStatusItem);
                            // saveChanges takes effect only here; the two adding branches save
                            // through Add regardless.
                            if (saveChanges)
                            { SaveChanges(); }
                        }
                    }

                    // Errors recorded by Add are returned as the error message instead of the
                    // success text.
                    if (Utils.UError.HasErrors())
                    {
                        return Utils.UMessage.SendErrors();
                    }
                }
                catch (Exception e)
                {
                    return Utils.UMessage.SendMessage(e.Message, Utils.UMessageType.Error);
                }
            }
            return Utils.UMessage.SendSuccess("Alterações efetuadas com Sucesso.");
        }

        public override bool IsInvalid(Data.Entities.Evento.BeneficiarioBoletoInscricaoStatus pEntity)
        {
            // Both ids must be above 0; failures are copied into UError, whose overall state is
            // returned.
            Validator.That(pEntity.InscricaoId, "InscricaoId").IsGreaterThan(0);
            Validator.That(pEntity.BeneficiariosBoletoEventoId, "BeneficiariosBoletoEventoId").IsGreaterThan(0);

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error =>
                {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }

            return Utils.UError.HasErrors();
        }
    }
}
