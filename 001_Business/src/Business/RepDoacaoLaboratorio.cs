/*
 * Validates and stores laboratory donations, creates a charge for each and emails the donor a link
 * to its boleto page. SaveNewAndSendEmail requires IsInvalid to pass, then creates the charge and
 * saves. Only after that does it send the email and save again with EmailEnviado set.
 */
using Data;
using Data.Entities.AcaoSocial;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepDoacaoLaboratorio : Repositories.GenericRepository<Data.Entities.AcaoSocial.DoacaoLaboratorio>
    {
        public RepDoacaoLaboratorio(SgunEntities context) : base(context)
        {
        }

        public override bool IsInvalid(DoacaoLaboratorio pEntity)
        {
            Validator Validator = new Validator(ValidationLanguageEnum.Portuguese);

            // Requires Cnpj, Contato and Email to be non-empty and ValorDoacao to be nonzero; no
            // format checks are made.
            Validator.That(pEntity.Cnpj, "CNPJ").Not().IsEmpty("O CNPJ da Empresa é obrigatório.");
            Validator.That(pEntity.Contato, "Conatto").Not().IsEmpty("O Cpf é obrigatória.");
            Validator.That(pEntity.Email, "Telefone").Not().IsEmpty("O Telefone é obrigatório.");
            Validator.That(pEntity.Email, "Email").Not().IsEmpty("O Email é obrigatório.");
            Validator.That(pEntity.ValorDoacao, "ValorDoacao").Not().IsZero("O Valor da Doação é obrigatório");

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error =>
                {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }
            return Utils.UError.HasErrors();
        }


        public void SaveNewAndSendEmail(DoacaoLaboratorio doacao, Data.Entities.Global.BeneficiarioBoleto beneficiarioBoleto, Domain.CobrancaDomain cobrancaDomain)
        {
            if (!IsInvalid(doacao))
            {
                doacao.DataCadastro = DateTime.Now;
                doacao.EmailEnviado = false;

                // The charge is created before the donation is added and saved; the email link
                // later reads doacao.CobrancaId.
                cobrancaDomain.CreateCobrancaForDoacaoLaboratorio(doacao, beneficiarioBoleto);

                Add(doacao);
                SaveChanges();

                // Email failures are caught and ignored; the donation and charge stay saved with
                // EmailEnviado false.
                try
                {
                    Utils.EmailDoacao email = new Utils.EmailDoacao(doacao.Email);
                    // The link is the UrlSgun setting plus the boleto page path with the charge id
                    // as its query, e.g. ending in cobrancaId=42.
                    email.EnviarNotificaoLaboratorios(Utils.UAppSettings.GetSetting("UrlSgun") + "/doacao/laboratorios/boleto.aspx?cobrancaId=" + doacao.CobrancaId);
                    doacao.EmailEnviado = true;
                    Update(doacao);
                    SaveChanges();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
