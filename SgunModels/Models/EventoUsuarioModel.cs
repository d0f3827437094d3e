/*
 * Links an EventoId, an InscricaoId and a login, with no behavior.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoUsuarioModel
    {
        public int EventoId { get; set; }
        public int InscricaoId { get; set; }
        public string Login { get; set; }
    }
}
