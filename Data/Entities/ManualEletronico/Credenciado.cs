/*
 * Accredited person of an exhibitor, with name, CPF and role. The credential type is given only as
 * TipoCredencialId, with no navigation to TipoCredencial. CPF is a string, so leading zeros are
 * kept.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class Credenciado
    {
        public int Id { get; set; }
        public int ExpositorId { get; set; }
        public virtual Expositor Expositor { get; set; }
        public int TipoCredencialId { get; set; }
        public string NomeCompletoCredenciado { get; set; }
        public string CPF { get; set; }
        public string CargoCredenciado { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
    }
}
