/*
 * Records a donor's registration, with identity, e-mail, how the donation is handled, and a
 * sent-e-mail flag. RegionalEntregaId is nullable, so a donation can exist without a delivery
 * regional.
 */
using System;
using Data.Entities;

namespace Data.Entities.AcaoSocial
{
    public class Doacao
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Email { get; set; }
        public TipoDoacao TipoDoacao { get; set; }
        public int? RegionalEntregaId { get; set; }
        public virtual Regional RegionalEntrega { get; set; }
        public virtual EnderecoRetirada EnderecoRetirada { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool EmailEnviado { get; set; }
    }
}
