/*
 * User search filter with lists of associate and non-associate categories, regionals and ids, a
 * year and free search text. A year of 0 and null lists are accepted as given.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UsuarioFiltroModel
    {
        public List<AssociadoModel> CategoriaAssociados { get; set; }
        public List<NaoAssociadoModel> CategoriaNaoAssociados { get; set; }
        public List<RegionalModel> Regionais { get; set; }
        public List<int> Ids { get; set; }
        public int Ano { get; set; }
        public string Busca { get; set; }
    }
}
