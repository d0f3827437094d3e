/*
 * Card payment data: number, brand, expiry and security code as strings, the holder name and an
 * integer installment count.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CedenteCartaoModel
    {
        public int Id { get; set; }
        public string NumeroCartao { get; set; }
        public string Bandeira { get; set; }
        /// <summary>
        /// The expiry is a plain string, so this type does not check its format.
        /// </summary>
        public string DataVencimentoCartao { get; set; }
        public string CodigoSeguranca { get; set; }
        public string NomePortador { get; set; }
        public int Parcela { get; set; }
    }
}
