// Stand-in for the TNValidate library: the message language chosen when a Validator is created.
namespace TNValidate
{
    public enum ValidationLanguageEnum
    {
        Portuguese = 1,
        Portugues = Portuguese,
        PORTUGUESE = Portuguese,
        PT_BR = Portuguese,
        PT_br = Portuguese,
        PtBr = Portuguese,
        ptBR = Portuguese,
        pt_Br = Portuguese,
        pt = Portuguese,
        BR = Portuguese
    }
}
