/*
 * Filter values for generated annuities: a year, a regional id, an associate category and a
 * CPF/CNPJ string.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AnuidadeGeradaFiltroModel
    {
        public int AnoAnuidade { get; set; }
        public int RegionalId { get; set; }
        public int CategoriaAssociado { get; set; }
        public string CpfCnpj { get; set; }
    }
}
