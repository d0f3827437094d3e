/*
 * Image that can be carried as Base64 text or as a raw byte Buffer; nothing keeps the two in sync.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ImagemPerfilModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public string Extension { get; set; }
        public string Base64 { get; set; }
        public byte[] Buffer { get; set; }
    }
}
