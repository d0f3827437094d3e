/*
 * Pairs header titles with a typed array for an Excel export, and requires a non-empty header and
 * a non-null array.
 */
using System;

namespace Business.Utils
{
    public class ExcelTable
    {
        public string[] Header { get; set; }
        public Array Lista;

        public ExcelTable(string[] header, Array lista)
        {
            if (header == null || header.Length == 0)
                throw new ArgumentNullException("header", "O header não pode ser null ou vazio");

            if (lista == null) throw new ArgumentNullException("lista");

            // The column count is the number of public properties of the array's element type; for
            // example, an element type with three properties needs exactly three header names.
            var elementos = lista.GetType().GetElementType().GetProperties();
            if (header.Length != elementos.Length)
                throw new Exception("A quantidades de colunas do header e da lista passados não são iguais.");

            Lista = lista;
            Header = header;
        }
    }
}
