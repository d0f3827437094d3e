using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CertificadoModel
    {
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
        public bool IsTrabalho { get; set; }
        public int TrabalhoId { get; set; }
        public string Modelo { get; set; }
    }
}
