/*
 * One read-status record plus extra ids and a list of UsuarioObservacaoModel entries; ObservacaoId
 * and ObsId, and UsuarioLeuId and UserLogadoId, are separate members that nothing keeps equal.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ObservacoesLidasModel
    {
        public int Id { get; set; }
        public int ObservacaoId { get; set; }
        public int UsuarioLeuId { get; set; }
        public bool IsObservacaoLida { get; set; }
        public DateTime DataCadastro { get; set; }
        public int ObsId { get; set; }
        public int UserLogadoId { get; set; }
        public int UsuarioId { get; set; }
        public List<UsuarioObservacaoModel> ListObservacoes { get; set; }
    }
}
