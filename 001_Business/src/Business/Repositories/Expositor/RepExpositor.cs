/*
 * Manages an event's exhibitors: it looks them up by id, by event, or by CNPJ within an event, and
 * it adds and updates them after stamping timestamps, validating and saving. AddExpositor and
 * UpdateExpositor call the overridden Add and Update. Those overrides record problems in UError
 * instead of throwing, and the wrappers read UError to choose between an error string and a
 * success string. IsInvalid is the check both paths run before touching the context.
 */
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities.ManualEletronico;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepExpositor: GenericRepository<Expositor>
    {
        Validator Validator;

        public RepExpositor(SgunEntities context)
            : base(context)
        {
            Validator = new Validator(TNValidate.ValidationLanguageEnum.Portuguese);
        }

        public Expositor GetExpositorById(int id)
        {
            return Single(x => x.Id == id);
        }

        public IQueryable<Expositor> GetExpositor(int eventoId)
        {
            return Where(x =>x.EventoId == eventoId);
        }

        /// <summary>
        /// Matches on both CNPJ and event id, so a CNPJ is looked up within one event only.
        /// </summary>
        public Expositor GetExpositor(string Cnpj, int eventoId)
        {
            return Single(x => x.CnpjExpositor == Cnpj && x.EventoId == eventoId);
        }

        /// <summary>
        /// Add dispatches to the override below and returns nothing; the outcome is read back from
        /// UError.
        /// </summary>
        public string AddExpositor(Expositor pEntity)
        {
            Add(pEntity);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Expositor adicionado com sucesso");
        }

        public override void Add(Expositor pEntity)
        {
            // The null test comes first, so IsInvalid, which reads the entity's fields, is never
            // called with null. A null entity and an invalid one both record the same message.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Expositor.");
                return;
            }

            try
            {
                // Creation and update stamps use local time and are set just before the entity
                // goes to the base Add.
                pEntity.DataCadastro = DateTime.Now;
                pEntity.DataAtualizacao = DateTime.Now;
                base.Add(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                // Exceptions from the base call or SaveChanges become UError messages, so the
                // wrapper returns them through SendErrors.
                UError.AddMessage(ex.Message);
            }
        }

        public string UpdateExpositor(Expositor pEntity)
        {
            Update(pEntity);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Expositor alterado com sucesso");
        }

        public override void Update(Expositor pEntity)
        {
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar o Expositor.");
                return;
            }
            try
            {
                // Update refreshes only DataAtualizacao, so DataCadastro keeps whatever value the
                // incoming entity carries.
                pEntity.DataAtualizacao = DateTime.Now;
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception ex)
            {
                UError.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// The address, legal-representative, CNPJ, company-name and phone strings must all be
        /// non-empty, and the purchased area and EventoId must be greater than zero. Each failing
        /// rule's message is copied into UError, the same store Add and Update report through.
        /// </summary>
        public override bool IsInvalid(Expositor pEntity)
        {
            Validator.That(pEntity.CargoRepresentanteLegalExpositor, "CargoRepresentanteLegalExpositor")
            .Not().IsEmpty("Deve ser informado o cargo do representante do Expositor.");

            Validator.That(pEntity.Bairro, "Bairro")
            .Not().IsEmpty("Deve ser informado o bairro do Expositor.");

            Validator.That(pEntity.Cep, "Cep")
            .Not().IsEmpty("Deve ser informado o CEP do Expositor.");

            Validator.That(pEntity.Cidade, "Cidade")
            .Not().IsEmpty("Deve ser informado a Cidade do Expositor.");

            Validator.That(pEntity.CnpjExpositor, "CNPJ")
            .Not().IsEmpty("Deve ser informado o CNPJ do Expositor.");

            Validator.That(pEntity.CpfRepresentanteLegalExpositor, "CpfRepresentanteLegalExpositor")
            .Not().IsEmpty("Deve ser informado o CPF do Representante Legal do Expositor.");

            Validator.That(pEntity.Endereco, "Endereco")
            .Not().IsEmpty("Deve ser informado o Endereço do Expositor.");

            Validator.That(pEntity.EspacoCompradoEmM2, "EspacoCompradoEmM2")
            .IsGreaterThan(0);

            Validator.That(pEntity.Estado, "Estado")
            .Not().IsEmpty("Deve ser informado a UF do Expositor.");

            Validator.That(pEntity.EventoId, "EventoId")
            .IsGreaterThan(0);

            Validator.That(pEntity.NomeRepresentanteLegalExpositor, "NomeRepresentanteLegalExpositor")
            .Not().IsEmpty("Deve ser informado o Nome do Representante Legal do Expositor.");

            Validator.That(pEntity.Numero, "Numero")
            .Not().IsEmpty("Deve ser informado o número do logradouro do Expositor.");

            Validator.That(pEntity.RazaoSocial, "RazaoSocial")
            .Not().IsEmpty("Deve ser informado a Razão Social do Expositor.");

            Validator.That(pEntity.Telefone, "Telefone")
            .Not().IsEmpty("Deve ser informado o Telefone do Expositor.");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }
    }

}
