/*
 * A regional with id, description and its list of cities, whose element type comes from
 * CaltevoModels, and the list may be null.
 */
using System.Collections.Generic;
using CaltevoModels.Models;

namespace SgunModels.Models
{
    public class RegionalModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public List<CidadeRegionalModel> Cidades { get; set; }
    }
}
