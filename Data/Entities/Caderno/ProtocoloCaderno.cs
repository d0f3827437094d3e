/*
 * Records one protocol submission. The company's CNPJ, name and legal name are copied in as text
 * instead of linking an EmpresaCaderno row. The responsible person's name, role, e-mail, phones
 * and the submission date are stored with them.
 */
using System;

namespace Data.Entities.Caderno
{
    public class ProtocoloCaderno
    {
        public int Id { get; set; }
        public string EmpresaCnpj { get; set; }
        public string EmpresaNome { get; set; }
        public string EmpresaRazaoSocial { get; set; }
        public string ResponsavelNome { get; set; }
        public string ResponsavelSobreNome { get; set; }
        public string Cargo { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Celular { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
