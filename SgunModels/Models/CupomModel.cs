using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CupomModel
    {
        public int EventoId { get; set; }
        public string CodigoIdentificador { get; set; }
    }
}
