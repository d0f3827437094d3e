/*
 * Names a venue with a contact phone and an EnderecoEvento address reached through a virtual
 * navigation property.
 */
namespace Data.Entities.Evento
{
    public class LocalEvento
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string TelefoneContato { get; set; }
        public virtual EnderecoEvento EnderecoEvento { get; set; }
    }
}
