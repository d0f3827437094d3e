/*
 * Edit request for addresses: ids to drop plus new entries, both null until set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EnderecoUpdateModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
        /// <summary>
        /// Being bool?, this flag has a third state, null, beside true and false.
        /// </summary>
        public bool? EnderecoInvalido { get; set; }
        public IEnumerable<int> EnderecosRemovidas { get; set; }
        public List<EnderecoModel> NovosEnderecos { get; set; }
    }
}
