/*
 * One record with a file name, a date, an integer Status and a decimal Total, with error and
 * success details each held in a single string.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ImportaAnuidadeModel
    {
        public int Id { get; set; }
        public string Arquivo { get; set; }
        public DateTime DataCadastro { get; set; }
        public int Status { get; set; }
        public decimal Total { get; set; }
        public string DetalhesErros { get; set; }
        public string DetalhesSucessos { get; set; }
    }
}
