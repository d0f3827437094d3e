/*
 * Card and holder data for a card payment: number, brand, expiry, security-code indicator, holder
 * name, CPF and birth date, installment count and a token.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class CedenteCartao
    {
        public int Id { get; set; }
        public string NumeroCartao { get; set; }
        public string Bandeira { get; set; }
        /// <summary>
        /// Expiry is kept as a full DateTime, so a month and year expiry needs a day chosen when
        /// stored.
        /// </summary>
        public DateTime DataVencimentoCartao { get; set; }
        public int IndicadorCodigoSeguranca { get; set; }
        public string NomePortador { get; set; }
        public string CpfPortador { get; set; }
        public DateTime DataNascimentoPortador { get; set; }
        public int Parcela { get; set; }
        public string TokenCartao { get; set; }
    }
}
