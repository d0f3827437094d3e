/*
 * Collects error entries and success entries in two separate lists.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ImportaAnuidadeRetornoModel
    {
        public List<ImportaAnuidadeErroModel> ImportaAnuidadeErros { get; set; }
        public List<ImportaAnuidadeSucessoModel> ImportaAnuidadeSucessos { get; set; }

        /// <summary>
        /// Both lists are created here, so a new instance can be added to at once; they become null
        /// only if a caller assigns null.
        /// </summary>
        public ImportaAnuidadeRetornoModel()
        {
            ImportaAnuidadeErros = new List<ImportaAnuidadeErroModel>();
            ImportaAnuidadeSucessos = new List<ImportaAnuidadeSucessoModel>();
        }
    }
}
