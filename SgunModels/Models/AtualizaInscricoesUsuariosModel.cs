/*
 * Holds an event year and an array of user guid strings.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AtualizaInscricoesUsuariosModel
    {
        public int EventoAno { get; set; }
        public string[] UsuariosGuids { get; set; }
    }
}
