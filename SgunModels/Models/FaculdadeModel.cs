using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FaculdadeModel
    {
        public int Id { get; set; }
    }
}
