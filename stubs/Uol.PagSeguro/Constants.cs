// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Constants): document type names.
using System;

namespace Uol.PagSeguro.Constants
{
    public static class Documents
    {
        public static string GetDocumentByType(string type)
        {
            if (string.Equals(type, "CPF", StringComparison.OrdinalIgnoreCase))
            {
                return "CPF";
            }
            if (string.Equals(type, "CNPJ", StringComparison.OrdinalIgnoreCase))
            {
                return "CNPJ";
            }
            throw new ArgumentException("Tipo de documento desconhecido: " + type);
        }
    }
}
