/*
 * Boleto issue data: an id, a due date and four free-text instruction lines, Instrucao1 through
 * Instrucao4.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CedenteBoletoModel
    {
        public int Id { get; set; }
        public DateTime DataVencimento { get; set; }
        public string Instrucao1 { get; set; }
        public string Instrucao2 { get; set; }
        public string Instrucao3 { get; set; }
        public string Instrucao4 { get; set; }
    }
}
