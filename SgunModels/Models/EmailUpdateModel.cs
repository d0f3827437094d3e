/*
 * Describes an edit as ids to remove plus new entries to add, for a target user and the logged-in
 * user id; both collections stay null unless filled.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EmailUpdateModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
        public IEnumerable<int> EmailsRemovidos { get; set; }
        public List<EmailModel> NovosEmails { get; set; }
        public string TextoTrocaCategoria { get; set; }
    }
}
