/*
 * Up to three file payloads, each a byte buffer paired with an extension by suffix, so Buffer2
 * goes with Extension2. Any buffer may be null.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class GravaDocumentoResidenteModel
    {
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
        public int Ano { get; set; }
        public byte[] Buffer { get; set; }
        public string Extension { get; set; }
        public byte[] Buffer2 { get; set; }
        public string Extension2 { get; set; }
        public byte[] Buffer3 { get; set; }
        public string Extension3 { get; set; }
    }
}
