/*
 * Four text contact fields and a decimal amount; nothing here checks formats or that the amount is
 * positive.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class DoacaoLaboratorioModel
    {
        public string Cnpj { get; set; }
        public string Contato { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public decimal ValorDoacao { get; set; }
    }
}
