/*
 * Due date plus up to four instruction lines for a boleto, each a separate string.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class CedenteBoleto
    {
        public int Id { get; set; }
        public DateTime DataVencimento { get; set; }
        public string Instrucao1 { get; set; }
        public string Instrucao2 { get; set; }
        public string Instrucao3 { get; set; }
        public string Instrucao4 { get; set; }
    }
}
