/*
 * Holds a UserCookie string and a non-nullable UltimaAtualizacao timestamp.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LerNotificacaoModel
    {
        public string UserCookie { get; set; }
        public DateTime UltimaAtualizacao { get; set; }
    }
}
