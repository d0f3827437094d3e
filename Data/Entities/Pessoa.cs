/*
 * Person summary with a name, an association type and category ids. CategoriaNaoAssociadoId may be
 * null, while CategoriaAssociadoId always holds a number.
 */
using Data.Entities.Evento;

namespace Data.Entities
{
    public class Pessoa
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public TipoAssociacaoE TipoAssociacao { get; set; }
        public int CategoriaAssociadoId { get; set; }
        public int AssociadoSgunId { get; set; }
        public int? CategoriaNaoAssociadoId { get; set; }
    }
}
