/*
 * Describes an association by type, registration number and address, with flags for required
 * documents, hiding and APC access.
 */
namespace Data.Entities
{
    public class Associado
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        public string NumeroRegistro { get; set; }
        public virtual Endereco Endereco { get; set; }
        public bool RequerDocumento { get; set; }
        public bool IsHidden { get; set; }
        public bool AcessoApc { get; set; }
    }
}
