/*
 * Drop-down options: charge descriptions keyed by string and applications keyed by integer id.
 */
using System.Collections.Generic;

namespace CaltevoModels.Models
{
    public class BuscaAvancadaCobrancaModel
    {
        public Dictionary<string, string> DropDownListDescricaoCobranca { get; set; }
        public Dictionary<int, string> DropDownListAplicacao { get; set; }
    }
}
