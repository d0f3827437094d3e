/*
 * One Valor and one Prazo shared by every code in CategoriesCodes for a single EventoId.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class GroupEventoCategoriaPrazoAddModel
    {
        public int EventoId { get; set; }
        public List<int> CategoriesCodes { get; set; }
        public decimal Valor { get; set; }
        public DateTime Prazo { get; set; }
    }
}
