/*
 * Holds an integer SgunId, a Guid, a password string and a RequerDocumento flag.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AddUserPecModel
    {
        public int SgunId { get; set; }
        public Guid Guid { get; set; }
        public string Senha { get; set; }
        public bool RequerDocumento { get; set; }
    }
}
