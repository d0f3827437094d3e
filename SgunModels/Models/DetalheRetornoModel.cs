using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class DetalheRetornoModel
    {
        public string NossoNumero { get; set; }
    }
}
