/*
 * Looks up Trabalho records by Sigla, optionally within an event, and lists those of an event.
 * Validation requires the author CPF, Sigla, theme and authors to be filled in, with errors
 * collected in the shared UError.
 */
using Business.Repositories;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using TNValidate;
using Data.Entities.Evento;
using Business.Utils;

namespace Business
{
    public class RepTrabalho : GenericRepository<Trabalho>
    {
        private Validator validator;

        public RepTrabalho(Data.SgunEntities context)
            : base(context)
        {
            validator = new Validator(ValidationLanguageEnum.Portuguese);
        }

        public Trabalho GetBySigla(string sigla)
        {
            return this.First(x => x.Sigla == sigla);
        }

        public Trabalho GetBySiglaAndEvento(string sigla, int EventoId)
        {
            return this.First(x => x.Sigla == sigla && x.EventoId == EventoId);
        }

        public IQueryable<Trabalho> ByEventoId(int eventoId)
        {
            // A non-positive event id returns null rather than an empty query, so callers must
            // check for null before enumerating.
            if (eventoId > 0)
            {
                return Where(x => x.EventoId == eventoId);
            }
            else
            {
                return null;
            }
        }

        public override bool IsInvalid(Trabalho pEntity)
        {
            // Each rule adds its Portuguese message when its field is empty; all four are checked
            // before the results are copied into UError.
            validator.That(pEntity.CpfAutor, "Cpf").Not().IsEmpty("O Cpf do autor é obrigatório.");
            validator.That(pEntity.Sigla, "Sigla").Not().IsEmpty("A Sigla do trabalho é obrigatório.");
            validator.That(pEntity.Tema, "Tema").Not().IsEmpty("O tema do trabalho é obrigatório.");
            validator.That(pEntity.Autores, "Autores").Not().IsEmpty("O nome do(s) autor(es) do trabalho é obrigatório.");
            
            if (validator.HasErrors())
                validator.ValidatorResults.ToList().ForEach(error => { UError.AddMessage(error.ValidationMessage); });

            return UError.HasErrors();
        }


    }
}
