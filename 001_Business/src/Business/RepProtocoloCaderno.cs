/*
 * Repository for ProtocoloCaderno entities whose validity check requires the company fields (CNPJ,
 * trade name, legal name) and the responsible person's name, surname, role, email, phone and
 * mobile to be non-empty. Each rule failure from the TNValidate validator is copied into UError.
 * The return value comes from UError.HasErrors() rather than from the local validator, so it
 * depends on whatever UError holds when called.
 */
using Business.Repositories;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using TNValidate;
using Data.Entities;
using Business.Utils;
using Data.Entities.Caderno;

namespace Business
{
    public class RepProtocoloCaderno : GenericRepository<ProtocoloCaderno>
    {
        public RepProtocoloCaderno(Data.SgunEntities context)
            : base(context)
        {
        }

        public override bool IsInvalid(ProtocoloCaderno pEntity)
        {
            // Portuguese is passed so the library's own messages match the custom ones.
            Validator validator = new Validator(ValidationLanguageEnum.Portuguese);
            validator.That(pEntity.EmpresaCnpj, "Nome").Not().IsEmpty("O CNPJ da Empresa é obrigatório.");
            validator.That(pEntity.EmpresaNome, "EmpresaNome").Not().IsEmpty("O Nome Fantasia da Empresa é obrigatória.");
            validator.That(pEntity.EmpresaRazaoSocial, "EmpresaRazaoSocial").Not().IsEmpty("A Razão Social da Empresa é obrigatória.");
            
            validator.That(pEntity.ResponsavelNome, "Nome").Not().IsEmpty("O nome é obrigatório.");
            validator.That(pEntity.ResponsavelSobreNome, "Sobrenome").Not().IsEmpty("O sobrenome é obrigatório.");
            validator.That(pEntity.Cargo, "Cargo").Not().IsEmpty("O Cargo é obrigatório.");
            validator.That(pEntity.Email, "Email").Not().IsEmpty("O Email é obrigatório.");
            validator.That(pEntity.Telefone, "Telefone").Not().IsEmpty("O telefone é obrigatório");
            validator.That(pEntity.Celular, "Celular").Not().IsEmpty("O celular é obrigatório");
            
            // Messages are added in rule order, company fields first, then the responsible's
            // fields.
            if (validator.HasErrors())
                validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });

            return Business.Utils.UError.HasErrors();
        }
    }
}
