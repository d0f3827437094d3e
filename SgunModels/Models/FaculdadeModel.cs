/*
 * Id, full and abbreviated descriptions, and city and state as free text, with no validation.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FaculdadeModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string DescricaoAbreviada { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
