/*
 * One failed CNAB return entry: document number, user name and login, type, and charged, paid, fee
 * and net amounts. It also holds the error text and a DetalheRetornoModel.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CnabErroModel
    {
        public int NumDocumento { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Tipo { get; set; }
        public decimal ValorCobranca { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorTarifa { get; set; }
        /// <summary>
        /// ValorLiquido is stored on its own; nothing here derives it from ValorPago and
        /// ValorTarifa.
        /// </summary>
        public decimal ValorLiquido { get; set; }
        public string ErrorMessage { get; set; }
        public DetalheRetornoModel DetalheRetorno { get; set; }
    }
}
