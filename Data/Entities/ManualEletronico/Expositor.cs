/*
 * Exhibitor at an event, given only by EventoId with no navigation. It holds company address,
 * contact details, legal representative and purchased floor space.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class Expositor
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        /// <summary>
        /// CNPJ, CEP and phone are strings, so leading zeros and punctuation survive storage.
        /// </summary>
        public string CnpjExpositor { get; set; }
        public string RazaoSocial { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Telefone { get; set; }
        public string NomeRepresentanteLegalExpositor { get; set; }
        public string CpfRepresentanteLegalExpositor { get; set; }
        public string CargoRepresentanteLegalExpositor { get; set; }
        /// <summary>
        /// Area in square metres, stored as decimal so fractions such as 12.5 are kept exactly.
        /// </summary>
        public decimal EspacoCompradoEmM2 { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
    }
}
