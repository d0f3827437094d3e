/*
 * Bundles a UsuarioModel with its associated and non-associated relation objects and a profile
 * image model.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AssociacaoModel
    {
        public UsuarioModel Usuario { get; set; }
        public RelUsuarioAssociadoModel RelUsuarioAssociado { get; set; }
        public RelNaoAssociadoModel RelNaoAssociado { get; set; }
        public ImagemPerfilModel Imagem { get; set; }
    }
}
