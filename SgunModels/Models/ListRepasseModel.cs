/*
 * One row with user, category and Anuidade text and a year; both amounts are nullable, and
 * GeradaEmLote is a string, not a bool.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListRepasseModel
    {
        public int Id { get; set; }
        public string UsuarioNome { get; set; }
        public string UsuarioLogin { get; set; }
        public string Categoria { get; set; }
        public string Anuidade { get; set; }
        public int Ano { get; set; }
        public decimal? ValorPago { get; set; }
        public decimal? ValorFebrasgo { get; set; }
        public string GeradaEmLote { get; set; }
    }
}
