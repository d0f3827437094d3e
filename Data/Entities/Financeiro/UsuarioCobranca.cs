/*
 * Billing profile of the person charged: login, name, e-mail, phone parts as strings, association
 * type and category, a billing address and the charges that point to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data.Entities.Financeiro
{
    public class UsuarioCobranca
    {
        public int Id { get; set; }
        public string LoginUsuario { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string TelefoneDDI { get; set; }
        public string TelefoneDDD { get; set; }
        public string TelefoneNumero { get; set; }
        public TipoAssociacao TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public int EnderecoCobrancaId { get; set; }
        public virtual EnderecoCobranca EnderecoCobranca { get; set; }
        /// <summary>
        /// InverseProperty pairs this collection with Cobranca.UsuarioCobranca, not
        /// Cobranca.UsuarioResponsavel, since both reference this type.
        /// </summary>
        [InverseProperty("UsuarioCobranca")]
        public virtual ICollection<Cobranca> Cobrancas { get; set; }
    }
}
