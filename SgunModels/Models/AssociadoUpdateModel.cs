/*
 * Update request for a user's associate type. It carries the user and type ids, an associate flag,
 * a keep-documentation flag, a specialty, an attendant and the logged-in user id.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AssociadoUpdateModel
    {
        public int IdUsuario { get; set; }
        public int IdTipo { get; set; }
        public bool IsAssociado { get; set; }
        public bool KeepDocumentation { get; set; }
        public string Especialidade { get; set; }
        public string Atendente { get; set; }
        public int UsuarioLogadoId { get; set; }
    }
}
