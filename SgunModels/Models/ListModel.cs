/*
 * Base paging and sorting state, with a generic subclass that adds the rows and a filter; RowStart
 * and RowsDisplay are plain ints with no bounds check.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListModel
    {
        public string SortCol { get; set; }
        public string SortDir { get; set; }
        public string Search { get; set; }
        public List<string> SearchCols { get; set; }
        public int RowStart { get; set; }
        public int RowsDisplay { get; set; }
        public int TotalRows { get; set; }
    }

    public class ListModel<T> : ListModel
    {
        /// <summary>
        /// List and Data are separate members, as are the base TotalRows and RecordsTotal, and
        /// nothing keeps either pair equal.
        /// </summary>
        public List<T> List { get; set; }
        public List<T> Data { get; set; }
        public int RecordsTotal { get; set; }
        public ListFiltroModel Filtro { get; set; }
    }
}
