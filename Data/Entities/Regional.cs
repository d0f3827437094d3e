/*
 * Region with a description and its cities as CidadeRegional rows.
 */
using System.Collections.Generic;

namespace Data.Entities
{
    public class Regional
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public virtual IList<CidadeRegional> Cidades { get; set; }
    }
}
