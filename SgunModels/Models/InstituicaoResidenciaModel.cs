/*
 * Institution name, city and state as text, plus the target user's id and login and the logged-in
 * user's id.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InstituicaoResidenciaModel
    {
        public string Nome { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public int UsuarioId { get; set; }
        public string UsuarioLogin { get; set; }
        public int UsuarioLogadoId { get; set; }
    }
}
