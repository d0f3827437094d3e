// Stand-in for the TNValidate library: the fluent validator that gathers the failed rules of one validation.
using System.Collections.Generic;
using TNValidate.ValidateBase;

namespace TNValidate
{
    public class Validator
    {
        private readonly object sync = new object();
        private List<ValidatorResult> results = new List<ValidatorResult>();

        public Validator()
            : this(ValidationLanguageEnum.Portuguese)
        {
        }

        public Validator(ValidationLanguageEnum language)
        {
            Language = language;
        }

        public ValidationLanguageEnum Language { get; private set; }

        // The results are handed over once: reading them empties the validator, so one kept in a field
        // starts the next validation clean.
        public IEnumerable<ValidatorResult> ValidatorResults
        {
            get
            {
                lock (sync)
                {
                    var handed = results;
                    results = new List<ValidatorResult>();
                    return handed;
                }
            }
        }

        public Validation<T> That<T>(T value, string fieldName)
        {
            return new Validation<T>(this, value, fieldName);
        }

        public bool HasErrors()
        {
            lock (sync)
            {
                return results.Count > 0;
            }
        }

        public void AddValidationError(string message, string fieldName, object value)
        {
            lock (sync)
            {
                results.Add(new ValidatorResult(fieldName, message));
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                results.Clear();
            }
        }
    }
}
