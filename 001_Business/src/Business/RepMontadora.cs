/*
 * Repository for Montadora entities that validates required data, stamps dates and saves
 * immediately through the shared context, sending validation and save failures to UError instead
 * of throwing. AddMontadora and UpdateMontadora call the overridden Add and Update and turn the
 * UError state into a success or error reply string. Lookups go by id, by exhibitor id, or by the
 * exhibitor's CNPJ within one event.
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
    public class RepMontadora : GenericRepository<Montadora>
    {
        /// <summary>
        /// Shared validator reused by every IsInvalid call on this repository.
        /// </summary>
        Validator Validator;

        public RepMontadora(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Montadora GetMontadoraById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<Montadora> GetMontadora(int expositorId)
        {
            // Returns a query rather than one record, so several Montadoras for one exhibitor are
            // all included.
            return Where(x => x.ExpositorId == expositorId);
        }

        public Montadora GetMontadora(string cnpjExpositor, int eventoId)
        {
            // Eager-loads Expositor together with the Montadora; the CNPJ and event pair is
            // expected to match exactly one Montadora.
            return Include("Expositor").Single(x => x.Expositor.CnpjExpositor == cnpjExpositor && x.Expositor.EventoId == eventoId);
        }

        public String AddMontadora(Montadora pEntity)
        {
            Add(pEntity);

            // The outcome of Add is known only from UError, because Add neither throws nor returns
            // a value.
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Montadora adicionada com sucesso");
        }

        public override void Add(Montadora pEntity)
        {
            // IsInvalid runs first and adds one message per failed field; the generic message is
            // added after them.
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar a Montadora.");
                return;
            }

            try
            {
                // Both timestamps come from the local clock at save time; Update refreshes only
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

        public String UpdateMontadora(Montadora pEntity)
        {
            Update(pEntity);

            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Montadora alterada com sucesso");
        }

        public override void Update(Montadora pEntity)
        {
            // Update applies the same full validation as Add, so a partial entity with any
            // required field empty is rejected.
            if (pEntity == null || this.IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar a Montadora.");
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

        public override bool IsInvalid(Montadora pEntity)
        {
            Validator.That(pEntity.CargoRepresentanteLegalMontadora, "CargoRepresentanteLegalMontadora").Not().IsEmpty("Deve ser informado o cargo do representante da Montadora.");
            Validator.That(pEntity.Bairro, "Bairro").Not().IsEmpty("Deve ser informado o bairro da Montadora.");
            Validator.That(pEntity.Cep, "Cep").Not().IsEmpty("Deve ser informado o CEP da Montadora.");
            Validator.That(pEntity.Cidade, "Cidade").Not().IsEmpty("Deve ser informado a Cidade da Montadora.");
            Validator.That(pEntity.CnpjMontadora, "CNPJ").Not().IsEmpty("Deve ser informado o CNPJ da Montadora.");
            Validator.That(pEntity.CpfRepresentanteLegalMontadora, "CpfRepresentanteLegalMontadora").Not().IsEmpty("Deve ser informado o CPF do Representante Legal da Montadora.");
            Validator.That(pEntity.Endereco, "Endereco").Not().IsEmpty("Deve ser informado o Endereço da Montadora.");
            Validator.That(pEntity.Estado, "Estado").Not().IsEmpty("Deve ser informado a UF da Montadora.");
            // ExpositorId must be positive and has no custom message, so its text comes from the
            // validator's Portuguese defaults.
            Validator.That(pEntity.ExpositorId, "ExpositorId").IsGreaterThan(0);
            Validator.That(pEntity.NomeRepresentanteLegalMontadora, "NomeRepresentanteLegalMontadora").Not().IsEmpty("Deve ser informado o Nome do Representante Legal da Montadora.");
            Validator.That(pEntity.Numero, "Numero").Not().IsEmpty("Deve ser informado o número do logradouro da Montadora.");
            Validator.That(pEntity.RazaoSocial, "RazaoSocial").Not().IsEmpty("Deve ser informado a Razão Social da Montadora.");
            Validator.That(pEntity.Telefone, "Telefone").Not().IsEmpty("Deve ser informado o Telefone da Montadora.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList()
                    .ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            // Returns true if UError holds any message, including ones recorded before this call.
            return UError.HasErrors();
        }
    }
}
