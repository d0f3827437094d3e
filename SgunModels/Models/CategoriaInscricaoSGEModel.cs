/*
 * Pairs a TipoId with a CategoriaId as plain integers.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CategoriaInscricaoSGEModel
    {
        public int TipoId { get; set; }
        public int CategoriaId { get; set; }
    }
}
