/*
 * Repository for Credenciado entities on a shared SgunEntities context that validates an entity,
 * stamps its dates and saves at once, reporting problems through UError instead of throwing.
 * AddCredenciado and UpdateCredenciado wrap Add and Update and turn the UError state into a reply
 * string. Add also checks the credential balance, which CalculaSaldoCredencial computes from
 * purchased quantities in RepDetalhePedido minus the Credenciados already registered for the same
 * exhibitor, event and type.
 */
using System;
using System.Linq;
using Data;
using Business.Repositories;
using Data.Entities;
using Data.Entities.ManualEletronico;
using Business.Utils;

using TNValidate;
using TNValidate.Shared;

namespace Business
{
    public class RepCredenciado : GenericRepository<Credenciado>
    {
        /// <summary>
        /// One validator instance per repository, reused by every IsInvalid call.
        /// </summary>
        Validator Validator;

        public RepCredenciado(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Credenciado GetCredenciadoById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<Credenciado> GetListCredenciado(string cnpjExpositor, int eventoId)
        {
            // Both overloads filter on the related Expositor and return an unexecuted query, so
            // callers can add filters before it runs.
            return Where(x => x.Expositor.CnpjExpositor == cnpjExpositor && x.Expositor.EventoId == eventoId);
        }

        public IQueryable<Credenciado> GetListCredenciado(int expositorId,int eventoId)
        {
            return Where(x => x.Expositor.Id == expositorId && x.Expositor.EventoId == eventoId);
        }

        public String AddCredenciado(Credenciado pEntity)
        {
            Add(pEntity);

            // Add reports failures only through UError, so the outcome is read from it here.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Credenciado adicionado com sucesso");
        }

        public override void Add(Credenciado pEntity)
        {
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Credenciado.");
                return;
            }

            // Requires pEntity.Expositor to be loaded, because the event id is taken from it
            // rather than from a key on the Credenciado.
            var saldo = CalculaSaldoCredencial(pEntity.TipoCredencialId, pEntity.ExpositorId, pEntity.Expositor.EventoId);

            if (saldo == 0)
            {
                UError.AddMessage("Não há saldo de credencial para o tipo solicitado.");
                return;
            }

            try
            {
                // Creation and update times are both set here; Update later refreshes only
                // DataAtualizacao.
                pEntity.DataCadastro = DateTime.Now;
                pEntity.DataAtualizacao = DateTime.Now;
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public String UpdateCredenciado(Credenciado pEntity)
        {
            Update(pEntity);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Credenciado alterado com sucesso");
        }

        public override void Update(Credenciado pEntity)
        {
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Credenciado.");
                return;
            }

            try
            {
                pEntity.DataAtualizacao = DateTime.Now;
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        public int CalculaSaldoCredencial(int tipoCredencialId, int expositorId, int eventoId)
        {
            RepTipoCredencial _repTipoCredencial = new RepTipoCredencial(this._context);
            RepDetalhePedido _repDetalhePedido = new RepDetalhePedido(this._context);
            
            // The type is looked up only for its Descricao, because purchased items are matched to
            // the credential type by description text.
            var tipoCredencial = _repTipoCredencial.GetTipoCredencialById(tipoCredencialId);

            var qtdCompradas = Convert.ToInt32(_repDetalhePedido.GetListDetalhesCredenciaisCompradas(expositorId, eventoId, tipoCredencial.Descricao).ToList().Sum(item => item.Quantidade));
            var qtdUtilizada = this.GetListCredenciado(expositorId,eventoId).Where(x => x.TipoCredencialId == tipoCredencialId).ToList().Count();

            // Example: order details with quantities 2 and 3 for this type and four registered
            // Credenciados give 5 - 4 = 1, so one more can be added.
            return qtdCompradas - qtdUtilizada;
        }

        public override bool IsInvalid(Credenciado pEntity)
        {
            Validator.That(pEntity.CPF, "CPF").Not().IsEmpty("Deve ser informado o CPF do Credenciado.");
            Validator.That(pEntity.CargoCredenciado, "CargoCredenciado").Not().IsEmpty("Deve ser informado o Cargo do Credenciado.");
            Validator.That(pEntity.ExpositorId, "ExpositorId").IsGreaterThan(0);
            Validator.That(pEntity.NomeCompletoCredenciado, "NomeCompletoCredenciado").Not().IsEmpty("Deve ser informado o Nome Completo do Credenciado.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList()
                    .ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // The result reflects all messages in UError, not only the ones added here, so an
            // error recorded earlier also marks this entity invalid.
            return UError.HasErrors();
        }
    }
}
