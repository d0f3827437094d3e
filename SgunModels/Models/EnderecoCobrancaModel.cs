using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EnderecoCobrancaModel
    {
        public string LoginUsuario { get; set; }
        public bool AlteraEnderecoCobrancaEmUsuario { get; set; }
    }
}
