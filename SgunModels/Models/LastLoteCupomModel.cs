/*
 * Numero is a char, so it holds exactly one character; Sigla is text.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class LastLoteCupomModel
    {
        public char Numero { get; set; }
        public string Sigla { get; set; }
    }
}
