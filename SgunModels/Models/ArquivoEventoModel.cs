/*
 * Event file entry with a group label, a name and the file's URL.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ArquivoEventoModel
    {
        public string Group { get; set; }
        public string Name { get; set; }
        public string UrlFile { get; set; }
    }
}
