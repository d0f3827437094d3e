/*
 * Holds an associate category: its id and its Tipo name.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AssociadoModel
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
    }
}
