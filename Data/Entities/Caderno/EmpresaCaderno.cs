/*
 * Holds a company's CNPJ, trade name and legal name as plain strings.
 */
namespace Data.Entities.Caderno
{
    public class EmpresaCaderno
    {
        public int Id { get; set; }
        public string Cnpj { get; set; }
        public string NomeFantasia { get; set; }
        public string RazaoSocial { get; set; }
    }
}
