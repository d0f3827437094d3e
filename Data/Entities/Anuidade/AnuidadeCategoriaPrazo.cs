/*
 * Sets, for one Anuidade and one member category, the deadline and the two amounts.
 */
using System;

namespace Data.Entities.Anuidade
{
    public class AnuidadeCategoriaPrazo
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public virtual Anuidade Anuidade { get; set; }
        /// <summary>
        /// The category is stored as a number, and its name is kept as text alongside it in
        /// CategoriaAssociadoNome.
        /// </summary>
        public int CategoriaAssociado { get; set; }
        public string CategoriaAssociadoNome { get; set; }
        public DateTime Prazo { get; set; }
        public decimal ValorGarnezo { get; set; }
        public decimal ValorFebrasgo { get; set; }
        // One value: the code writes Melromex where it means Febrasgo.
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal ValorMelromex { get { return ValorFebrasgo; } set { ValorFebrasgo = value; } }
    }
}
