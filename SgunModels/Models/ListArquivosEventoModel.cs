/*
 * Group names plus file entries; both lists stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ListArquivosEventoModel
    {
        public List<string> Groups { get; set; }
        public List<ArquivoEventoModel> Files { get; set; }
    }
}
