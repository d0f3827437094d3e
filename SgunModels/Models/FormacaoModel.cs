using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FormacaoModel
    {
        public int Id { get; set; }
    }
}
