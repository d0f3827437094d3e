/*
 * A note about a user, with the id of the user who recorded it, the text, and creation and change
 * timestamps.
 */
using System;

namespace SgunModels.Models
{
    public class UsuarioObservacaoModel
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int UsuarioCadastroId { get; set; }
        public string Observacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAlteracao { get; set; }
    }
}
