/*
 * One generated transfer batch with id, creation timestamp, a log date as a string, the generated
 * XML, the ZipResidentes string, the transfer amount and the annual-fee records it covers. The
 * list may be null.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class RepasseFebrasgoXmlModel
    {
        public int Id { get; set; }
        public DateTime DataCadastro { get; set; }
        public string DataLog { get; set; }
        public string XmlGerado { get; set; }
        public string ZipResidentes { get; set; }
        public decimal ValorRepasse { get; set; }
        public IList<AnuidadeGeradaModel> AnuidadeGerada { get; set; }
    }
}
