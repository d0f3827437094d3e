/*
 * Card and cardholder data for one payment. Brand, security-code indicator and instalment count
 * are integers, and the card number, token and security code are strings.
 */
using System;

namespace CaltevoModels.Models
{
    public class CedenteCartaoModel
    {
        public int Id { get; set; }
        public string NumeroCartao { get; set; }
        public string NomePortador { get; set; }
        public string CpfPortador { get; set; }
        public DateTime DataNascimentoPortador { get; set; }
        public DateTime DataVencimentoCartao { get; set; }
        public int Bandeira { get; set; }
        public int IndicadorCodigoSeguranca { get; set; }
        public int Parcela { get; set; }
        public string TokenCartao { get; set; }
        public string CodigoSeguranca { get; set; }
    }
}
