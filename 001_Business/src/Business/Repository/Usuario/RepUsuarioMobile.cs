/*
 * A repository for UsuarioMobile entities with no members of its own beyond a Portuguese-language
 * validator.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using TNValidate;
using SgunModels.Models;


namespace Business
{
    public class RepUsuarioMobile : GenericRepository<UsuarioMobile>
    {
        #region Properties

        TNValidate.Validator validator;

        #endregion

        public RepUsuarioMobile(SgunEntities context)
            : base(context)
        {
            // The validator is created here, but no method in this class reads it.
            this.validator = new TNValidate.Validator(ValidationLanguageEnum.Portuguese);
        }

    }
}
