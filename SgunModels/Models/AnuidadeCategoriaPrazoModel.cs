/*
 * Annuity price row for one associate category and deadline, with two stored decimal values.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AnuidadeCategoriaPrazoModel
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public int CategoriaAssociado { get; set; }
        public string CategoriaAssociadoNome { get; set; }
        public DateTime Prazo { get; set; }
        /// <summary>
        /// ValorMelromex stores nothing of its own: reading or writing it goes straight to
        /// ValorFebrasgo. For example, setting it to 150 makes ValorFebrasgo 150.
        /// </summary>
        public decimal ValorMelromex { get { return ValorFebrasgo; } set { ValorFebrasgo = value; } }
        public decimal ValorGarnezo { get; set; }
        public decimal ValorFebrasgo { get; set; }
    }
}
