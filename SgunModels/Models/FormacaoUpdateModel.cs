/*
 * Edit request holding ids to remove and new entries to add, along with the target user and the
 * logged-in user id.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FormacaoUpdateModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
        public IEnumerable<int> FormacoesRemovidas { get; set; }
        public List<FormacaoModel> NovasFormacoes { get; set; }
    }
}
