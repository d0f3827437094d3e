/*
 * Builder company hired by an exhibitor and linked by ExpositorId. It has its own CNPJ, address,
 * phone and legal representative. Its fields mirror Expositor's, minus the event link and floor
 * space.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class Montadora
    {
        public int Id { get; set; }
        public int ExpositorId { get; set; }
        public virtual Expositor Expositor { get; set; }
        /// <summary>
        /// Document numbers and CEP are strings, which keeps leading zeros.
        /// </summary>
        public string CnpjMontadora { get; set; }
        public string RazaoSocial { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Telefone { get; set; }
        public string NomeRepresentanteLegalMontadora { get; set; }
        public string CpfRepresentanteLegalMontadora { get; set; }
        public string CargoRepresentanteLegalMontadora { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
    }
}
