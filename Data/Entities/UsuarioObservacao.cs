/*
 * Note about a user that holds two Usuario references: the user it concerns and the one who
 * registered it, with creation and change timestamps.
 */
using System;

namespace Data.Entities
{
    public class UsuarioObservacao
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public int UsuarioCadastroId { get; set; }
        public virtual Usuario UsuarioCadastro { get; set; }
        public string Observacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAlteracao { get; set; }
    }
}
