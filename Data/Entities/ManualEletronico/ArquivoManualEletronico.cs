/*
 * Record of a file uploaded for an exhibitor, holding a display name, a stored path and a
 * registration time. It links to Expositor through both ExpositorId and a navigation property.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class ArquivoManualEletronico
    {
        public int Id { get; set; }
        public int ExpositorId { get; set; }
        public virtual Expositor Expositor { get; set; }
        public string NomeArquivo { get; set; }
        public string PathArquivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
