/*
 * Turns a PascalCase method name into words and replaces the English words found in a fixed
 * dictionary with Portuguese ones. Unknown words are kept as they are, and null or empty input is
 * returned unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Business.Utils
{
    public static class ServicoTraducao
    {
        private static readonly Dictionary<string, string> Palavras = new Dictionary<string, string>
        {
            { "Get", "Buscar" }, { "Save", "Salvar" }, { "Add", "Adicionar" }, { "Update", "Atualizar" },
            { "Remove", "Remover" }, { "Delete", "Excluir" }, { "Generate", "Gerar" }, { "Process", "Processar" },
            { "Change", "Alterar" }, { "Clear", "Limpar" }, { "Verify", "Verificar" }, { "All", "Todos" },
            { "List", "Lista" }, { "By", "Por" }, { "With", "Com" }, { "And", "E" }, { "Or", "Ou" },
            { "User", "Usuário" }, { "Users", "Usuários" }, { "Email", "E-mail" }, { "Login", "Login" }
        };

        public static string Traduzir(string metodo)
        {
            if (string.IsNullOrEmpty(metodo))
            {
                return metodo;
            }

            // A word is either a run of capitals not followed by a lowercase letter, or an
            // optional capital followed by lowercase letters and digits. So "GetXMLData" splits
            // into Get, XML, Data and becomes "Buscar XML Data". Characters such as underscores
            // are dropped.
            var partes = Regex.Matches(metodo, "[A-Z]+(?![a-z])|[A-Z]?[a-z0-9]+").Cast<Match>().Select(x => x.Value);

            return string.Join(" ", partes.Select(x => Palavras.ContainsKey(x) ? Palavras[x] : x));
        }
    }
}
