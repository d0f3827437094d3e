/*
 * An education entry with type, description and year, optionally tied to a Faculdade through the
 * nullable FaculdadeId.
 */
namespace Data.Entities
{
    public class Formacao
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public int Ano { get; set; }
        public int? FaculdadeId { get; set; }
        public virtual Faculdade Faculdade { get; set; }
    }
}
