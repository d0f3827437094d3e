/*
 * Holds header titles and row arrays for an Excel export. It rejects a null or empty header, and a
 * null or empty list, or one whose first row's length differs from the header's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Utils
{
    public class DynamicExcelTable
    {
        public string[] Header { get; set; }

        public List<object[]> Lista { get; set; }

        public DynamicExcelTable(string[] header, List<object[]> lista)
        {
            if (header == null || header.Length == 0)
                throw new ArgumentNullException("header", "O header não pode ser null ou vazio");

            // Only the first row's length is checked against the header, so later rows are not
            // validated here.
            if (lista == null || !lista.Any() || lista.First().Length != header.Length) throw new ArgumentNullException("lista");

            Lista = lista;
            Header = header;
        }
    }
}
