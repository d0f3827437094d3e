/*
 * Holds an id, a name and an integer StatusCobranca, with no behavior.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AjusteDeDadosModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int StatusCobranca { get; set; }
    }
}
