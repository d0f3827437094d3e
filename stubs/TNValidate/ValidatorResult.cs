// Stand-in for the TNValidate library: one failed rule (or added error) with the message that describes it.
namespace TNValidate
{
    public class ValidatorResult
    {
        public ValidatorResult(string fieldName, string validationMessage)
        {
            FieldName = fieldName;
            ValidationMessage = validationMessage;
        }

        public string FieldName { get; private set; }

        public string ValidationMessage { get; private set; }
    }
}
