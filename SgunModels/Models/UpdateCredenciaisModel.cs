/*
 * Wraps a list of registration ids for a credentials update.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UpdateCredenciaisModel
    {
        public List<int> InscricoesIds { get; set; }
    }
}
