/*
 * Loads event venues (LocalEvento) together with their EnderecoEvento address and copies
 * validation errors into UError. GetById uses First, so an unknown id throws instead of returning
 * null. IsInvalid sets no rules of its own and only forwards errors already held by the validator.
 */
using Business.Repositories;
using Business.Utils;
using Data;
using Data.Entities;
using Data.Entities.Evento;
using System.Linq;
using TNValidate;
using System.Web;
using System.Linq.Expressions;
using TNValidate.ValidateBase;

namespace Business
{
    public class RepLocalEvento : GenericRepository<LocalEvento>
    {
        private Validator validator;

        #region Constructor

        public RepLocalEvento(SgunEntities context) :base(context){

            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        #endregion

        public override bool IsInvalid(LocalEvento pEntity)
        {
            if (validator.HasErrors())
            {
                validator.ValidatorResults.ToList().ForEach(error => UError.AddMessage(error.ValidationMessage));
            }
            return UError.HasErrors();
        }

        public LocalEvento GetById(int id)
        {
            return Include("EnderecoEvento").First(x => x.Id == id);
        }
    }
}
