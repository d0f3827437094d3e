/*
 * Validates and stores donation records and notifies the donor by email. SaveNewAndSendEmail runs
 * IsInvalid first and saves the donation with EmailEnviado false. It then sends the mail that
 * matches the delivery type and saves again with the flag set. Validation messages flow into
 * Utils.UError, whose state decides the result.
 */
using Data;
using Data.Entities.AcaoSocial;
using System;
using System.Linq;
using TNValidate;

namespace Business
{
    public class RepDoacao : Repositories.GenericRepository<Data.Entities.AcaoSocial.Doacao>
    {
        public RepDoacao(SgunEntities context) : base(context)
        {
        }

        public override bool IsInvalid(Doacao pEntity)
        {
            // A fresh validator per call, so its results hold only this entity's checks.
            Validator Validator = new Validator(ValidationLanguageEnum.Portuguese);

            Validator.That(pEntity.Nome, "Nome").Not().IsEmpty("O CNPJ da Empresa é obrigatório.");
            Validator.That(pEntity.Cpf, "Cpf").Not().IsEmpty("O Cpf é obrigatória.");
            Validator.That(pEntity.Email, "Email").Not().IsEmpty("O Email é obrigatório.");

            // Regional delivery needs a regional id above 0, and a null id is treated as 0 and
            // fails; any other type needs the pickup address, so EnderecoRetirada must be non-null
            // here.
            if (pEntity.TipoDoacao == TipoDoacao.EntregarNaRegional)
                Validator.That(pEntity.RegionalEntregaId ?? 0, "RegionalEntregaId").IsGreaterThan(0, "A seleção de uma regional para entrega é obrigatória.");
            else
            {
                Validator.That(pEntity.EnderecoRetirada.Logradouro, "Logradouro").Not().IsEmpty("O logradouro do endereço de retirada é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.PontoReferencia, "PontoReferencia").Not().IsEmpty("O ponto de referência do endereço de retirada é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.Numero, "Número").Not().IsEmpty("O número do endereço de retirada é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.Cep, "Cep").Not().IsEmpty("O Cep do endereço é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.Bairro, "Bairro").Not().IsEmpty("O Bairro do endereço é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.Cidade, "Cidade").Not().IsEmpty("A cidade do endereço é obrigatória.");
                Validator.That(pEntity.EnderecoRetirada.Estado, "Estado").Not().IsEmpty("O Estado do endereço é obrigatória.");
            }

            if (Validator.HasErrors())
            {
                Validator.ValidatorResults.ToList().ForEach(error =>
                {
                    Utils.UError.AddMessage(error.ValidationMessage);
                });
            }
            // The verdict comes from UError, not the local validator, so messages already recorded
            // elsewhere also make this return true.
            return Utils.UError.HasErrors();
        }


        public void SaveNewAndSendEmail(Doacao doacao)
        {
            if (!this.IsInvalid(doacao))
            {
                doacao.DataCadastro = DateTime.Now;
                doacao.EmailEnviado = false;
                this.Add(doacao);
                // Saving before the email keeps the donation even if sending fails; it then stays
                // with EmailEnviado false.
                this.SaveChanges();

                try
                {
                    Utils.EmailDoacao email = new Utils.EmailDoacao(doacao.Email);
                    // Regional id 1 is sent as the fixed label "Sede"; other ids use the related
                    // regional's description.
                    if (doacao.TipoDoacao == TipoDoacao.EntregarNaRegional)
                        email.EnviarNotificaoEntregarNaRegional(doacao.RegionalEntregaId == 1 ? "Sede" : doacao.RegionalEntrega.Descricao);
                    else
                        email.EnviarNotificaoRetirarNoLocal();
                    // Reached only when sending raised no exception; any exception is swallowed,
                    // and the first save remains the final state.
                    doacao.EmailEnviado = true;
                    this.Update(doacao);
                    this.SaveChanges();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
