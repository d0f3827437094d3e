/*
 * Extends ListModel<T> with a typed filter, extra filters and page-based paging.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListModelWithFilter<T> : ListModel<T>
    {
        /// <summary>
        /// The new modifier hides the inherited ListFiltroModel Filtro, so code holding this object
        /// as ListModel&lt;T&gt; reads a different property.
        /// </summary>
        public new T Filtro { get; set; }
        public T Filter { get; set; }
        public CobrancaOutrosFiltrosModel OutrosFiltros { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        public string Sort { get; set; }
        public string Order { get; set; }
    }
}
