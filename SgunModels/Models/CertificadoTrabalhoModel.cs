/*
 * Holds a work's Sigla together with an integer year, Ano.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CertificadoTrabalhoModel
    {
        public string Sigla { get; set; }
        public int Ano { get; set; }
    }
}
