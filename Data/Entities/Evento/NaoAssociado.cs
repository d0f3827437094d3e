/*
 * Describes a non-member type with its document number, address, three flags and the
 * RelUsuarioNaoAssociado links to users.
 */
using System.Collections.Generic;

namespace Data.Entities.Evento
{
    public class NaoAssociado
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// One string holds either a CPF or a CNPJ; no format or length is enforced here.
        /// </summary>
        public string CPFCNPJ { get; set; }
        public virtual Endereco Endereco { get; set; }
        public bool RequerDocumento { get; set; }
        public bool IsHidden { get; set; }
        public bool AcessoApc { get; set; }
        public virtual ICollection<RelUsuarioNaoAssociado> RelUsuarioNaoAssociado { get; set; }
    }
}
