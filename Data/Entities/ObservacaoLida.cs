/*
 * Marks whether the user with id UsuarioLeuId has read a UsuarioObservacao. The reader is a plain
 * id with no navigation.
 */
using System;

namespace Data.Entities
{
    public class ObservacaoLida
    {
        public int Id { get; set; }
        public int ObservacaoId { get; set; }
        public virtual UsuarioObservacao Observacao { get; set; }
        public int UsuarioLeuId { get; set; }
        public bool IsObservacaoLida { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
