using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InstituicaoResidenciaModel
    {
        public string Nome { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
