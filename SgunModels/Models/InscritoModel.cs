/*
 * Row describing one person's registration outcome, with text fields and a Compareceu flag that
 * defaults to false.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InscritoModel
    {
        public string UsuarioLogin { get; set; }
        public string UsuarioNome { get; set; }
        public string MotivoNaoInscrito { get; set; }
        public string TipoInscricao { get; set; }
        public string CategoriaInscricao { get; set; }
        public string CupomUtilizado { get; set; }
        public bool Compareceu { get; set; }
    }
}
