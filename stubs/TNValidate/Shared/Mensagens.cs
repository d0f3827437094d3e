// Stand-in for the TNValidate library: the Portuguese texts describing each rule when the caller gives none.
namespace TNValidate.Shared
{
    public static class Mensagens
    {
        public static string Descrever(string campo, bool negada, string regra)
        {
            return string.Format("O campo \"{0}\" {1}{2}.", campo, negada ? "não " : "", regra);
        }

        public const string Vazio = "deve estar vazio";
        public const string Zero = "deve ser zero";
        public const string MaiorQue = "deve ser maior que {0}";
        public const string MaiorOuIgual = "deve ser maior ou igual a {0}";
        public const string MenorOuIgual = "deve ser menor ou igual a {0}";
        public const string Entre = "deve estar entre {0} e {1}";
        public const string DataValida = "deve conter uma data válida";
        public const string DataFutura = "deve ser uma data de hoje em diante";
        public const string Url = "deve conter um endereço (URL) válido";
        public const string Email = "deve conter um e-mail válido";
        public const string Tamanho = "deve ter entre {0} e {1} caracteres";
    }
}
