/*
 * Two independent boolean results, InscricaoPaga and AcessoApc, both false by default.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InscricaoLiberadaModel
    {
        public bool InscricaoPaga { get; set; }
        public bool AcessoApc { get; set; }
    }
}
