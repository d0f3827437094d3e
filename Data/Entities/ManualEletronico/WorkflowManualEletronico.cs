/*
 * Timestamped entry that points at an ArquivoManualEletronico by id only, with no navigation.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class WorkflowManualEletronico
    {
        public int Id { get; set; }
        public int ArquivoManualEletronicoId { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
