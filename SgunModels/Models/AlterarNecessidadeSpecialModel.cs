/*
 * Pairs a registration id with a special-need text string.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AlterarNecessidadeSpecialModel
    {
        public int InscricaoId { get; set; }
        public string NecessidadeSpecial { get; set; }
    }
}
