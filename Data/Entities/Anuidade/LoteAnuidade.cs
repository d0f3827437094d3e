/*
 * Holds one batch row for a fee boleto. It carries the payer's name, CPF and address, the due
 * date, Nnum, four instruction lines, and the amount, discount and total. Total is a stored value
 * in its own right and is not computed from Valor and ValorDesconto.
 */
using System;

namespace Data.Entities.Anuidade
{
    public class LoteAnuidade
    {
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Comp { get; set; }
        public string Cep { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public DateTime DataVencimento { get; set; }
        public int Nnum { get; set; }
        public string Instrucoes { get; set; }
        public string Instrucoes1 { get; set; }
        public string Instrucoes2 { get; set; }
        public string Instrucoes3 { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal Total { get; set; }
    }
}
