using System;
using System.Collections.Generic;

namespace SgunModels.Models.AcaoSocial
{
    public class DoacaoModel
    {
        public int? RegionalEntregaId { get; set; }
    }
}
