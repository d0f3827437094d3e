/*
 * Stores bank-slip beneficiary records and wraps Add and Update with validation, an immediate save
 * and a reply string. AddBeneficiarioBoleto and UpdateBeneficiarioBoleto call the overridden Add
 * or Update, which reject a null or invalid entity, save at once, and record any failure in UError
 * instead of throwing. The wrappers then read UError to choose between UMessage's error reply and
 * a success reply. IsInvalid copies the TNValidate results into UError, so UError is the state
 * that every step shares.
 */
using System;
using System.Linq;
using Data;
using Data.Entities;
using Business.Repositories;
using TNValidate;
using Business.Utils;
using Data.Entities.Global;

namespace Business
{
    public class RepBeneficiarioBoleto : GenericRepository<BeneficiarioBoleto>
    {
        /// <summary>
        /// Created once per repository with Portuguese messages and reused by every IsInvalid call.
        /// </summary>
        private TNValidate.Validator validator;
        public RepBeneficiarioBoleto(SgunEntities context)
            : base(context)
        {
            this.validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

        /// <summary>
        /// Both the agency and the account must match for a record to be returned.
        /// </summary>
        public BeneficiarioBoleto GetBeneficiarioBoleto(string agencia, string contaCorrente)
        {
            return this.Single(x => x.Agencia == agencia && x.ContaCorrente == contaCorrente);
        }

        /// <summary>
        /// UError is checked after Add, so an error from validation or from a failed save becomes
        /// the error reply.
        /// </summary>
        public string AddBeneficiarioBoleto(BeneficiarioBoleto beneficiarioBoleto)
        {
            this.Add(beneficiarioBoleto);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Boleto adicionado com sucesso");
        }

        public override void Add(BeneficiarioBoleto pEntity)
        {
            // The null check comes first so that IsInvalid never reads the fields of a null
            // entity; an invalid entity gets this generic message on top of the field messages.
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Boleto.");
                return;
            }
            try
            {
                base.Add(pEntity);
                // Each call is saved on its own, and a database exception is not rethrown but kept
                // in UError as its message.
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }

        public string UpdateBeneficiarioBoleto(BeneficiarioBoleto beneficiarioBoleto)
        {
            this.Update(beneficiarioBoleto);
            if (UError.HasErrors())
            {
                return UMessage.SendErrors();
            }

            return UMessage.SendSuccess("Beneficiário de Boleto alterado com sucesso");
        }

        public override void Update(BeneficiarioBoleto pEntity)
        {
            if (pEntity == null || IsInvalid(pEntity))
            {
                UError.AddMessage("É obrigatório informar os dados do Beneficiário de Boleto.");
                return;
            }
            try
            {
                // Same flow as Add: the entity is saved at once, and a failure is stored in UError
                // rather than thrown.
                base.Update(pEntity);
                SaveChanges();
            }
            catch (Exception e)
            {
                UError.AddMessage(e.Message);
            }
        }


        /// <summary>
        /// Returns UError.HasErrors(), so any message already in UError also makes this true.
        /// Carteira and DigitoContaCorrente must be greater than 0: Carteira 0 fails and 1 passes.
        /// The string fields must not be empty.
        /// </summary>
        public override bool IsInvalid(BeneficiarioBoleto pEntity)
        {
            validator.That(pEntity.Agencia, "Agencia")
              .Not().IsEmpty("A agência bancária é obrigatório.");

            validator.That(pEntity.ContaCorrente, "ContaCorrente")
              .Not().IsEmpty("A Conta Corrente é obrigatório.");

            validator.That(pEntity.Carteira, "Carteira")
              .Not().IsLessThanOrEqual(0, "O Número da Carteira deve ser maior que 0");

            validator.That(pEntity.CodigoBanco, "CodigoBanco")
              .Not().IsEmpty("O Código do Banco é obrigatório.");

            validator.That(pEntity.CpfCnpj, "Cnpj")
              .Not().IsEmpty("O CNPJ do beneficiário é obrigatório.");

            validator.That(pEntity.DigitoContaCorrente, "DigitoContaCorrente")
              .Not().IsLessThanOrEqual(0, "O Dígito da ContaCorrente do beneficiário é obrigatório.");

            validator.That(pEntity.NomeTitular, "NomeTitular")
              .Not().IsEmpty("O Nome do Titular do beneficiário é obrigatório.");

            validator.That(pEntity.Especie, "Especie")
              .Not().IsEmpty("A Espécie do boleto é obrigatório.");

            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }

            return UError.HasErrors();
        }


        public BeneficiarioBoleto GetBeneficiarioBoletoById(int beneficiarioBoletoId)
        {
            return Single(x => x.Id == beneficiarioBoletoId);
        }

    }
}
