/*
 * Participant profile used by registrations, with login, name and badge name, CRM number and
 * state, contact data, association type and category, and an EnderecoEvento address.
 */
using System;

namespace Data.Entities.Evento
{
    public class UsuarioEvento
    {
        public UsuarioEvento()
        {
            // Every construction draws a new random Guid, so a value read from storage only takes
            // effect when assigned after construction.
            Guid = Guid.NewGuid();
        }

        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string LoginUsuario { get; set; }
        public virtual Usuario Usuario { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// DDI and DDD are ints while the number is a string; as ints, leading zeros in the codes
        /// are not kept, e.g. a code written 011 is stored as 11.
        /// </summary>
        public int TelefoneDDI { get; set; }
        public int TelefoneDDD { get; set; }
        public string TelefoneNumero { get; set; }
        public TipoAssociacaoE TipoAssociacao { get; set; }
        public int CategoriaAssociado { get; set; }
        public virtual EnderecoEvento EnderecoEvento { get; set; }
    }
}
