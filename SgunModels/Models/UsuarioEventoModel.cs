/*
 * A user as seen from an event, with identity, CRM and state, email, phone, category links and the
 * event address. Unlike UsuarioCobrancaModel, DDI and DDD are int here, so leading zeros are lost
 * and a missing value becomes 0.
 */
using System;

namespace SgunModels.Models
{
    public class UsuarioEventoModel
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string LoginUsuario { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Email { get; set; }
        public int TelefoneDDI { get; set; }
        public int TelefoneDDD { get; set; }
        public string TelefoneNumero { get; set; }
        /// <summary>
        /// Category appears three ways, as a required int and two nullable ids for associate and
        /// non-associate categories, and nothing here ties them together.
        /// </summary>
        public int CategoriaAssociado { get; set; }
        public int? CategoriaAssociadoId { get; set; }
        public int? CategoriaNaoAssociadoId { get; set; }
        public AssociadoModel RelUsuarioAssociado { get; set; }
        public NaoAssociadoModel RelUsuarioNaoAssociado { get; set; }
        public EnderecoEventoModel EnderecoEvento { get; set; }
    }
}
