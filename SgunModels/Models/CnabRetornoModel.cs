/*
 * Result of processing a CNAB return, split into a list of error entries and a list of success
 * entries.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CnabRetornoModel
    {
        public List<CnabErroModel> CnabErros { get; set; }
        public List<CnabSucessoModel> CnabSucessos { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can Add entries without a null check.
        /// </summary>
        public CnabRetornoModel()
        {
            CnabErros = new List<CnabErroModel>();
            CnabSucessos = new List<CnabSucessoModel>();
        }
    }
}
