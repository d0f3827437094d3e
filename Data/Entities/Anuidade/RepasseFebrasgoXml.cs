/*
 * Stores one Febrasgo transfer batch: the generated XML, a ZipResidentes string, a log string, the
 * amount, and the AnuidadeGerada rows pointing to it.
 */
using System;
using System.Collections.Generic;

namespace Data.Entities.Anuidade
{
    public class RepasseFebrasgoXml
    {
        public int Id { get; set; }
        public DateTime DataCadastro { get; set; }
        public string DataLog { get; set; }
        public string XmlGerado { get; set; }
        public string ZipResidentes { get; set; }
        public decimal ValorRepasse { get; set; }
        public virtual ICollection<AnuidadeGerada> AnuidadeGerada { get; set; }
    }
}
