// Stand-in for the TNValidate library: the message language chosen when a Validator is created.
namespace TNValidate
{
    public enum ValidationLanguageEnum
    {
        Portuguese = 1
    }
}
