/*
 * List filter fields. Inativo is bool?, so null is a third state beside true and false.
 */
using Data.Entities.Financeiro;
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListFiltroModel
    {
        /// <summary>
        /// This TipoAssociacao is not the enum nested in EnumGlobalModel, which would need that
        /// class as a qualifier.
        /// </summary>
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociacao { get; set; }
        public int Regional { get; set; }
        public string Busca { get; set; }
        public bool? Inativo { get; set; }
    }
}
