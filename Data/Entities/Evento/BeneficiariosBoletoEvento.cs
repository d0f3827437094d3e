/*
 * Links a boleto beneficiary to an event, with an active flag and a date. Desconto is an int, so
 * the discount it stores has no fractional part.
 */
using System;
using Data.Entities.Global;

namespace Data.Entities.Evento
{
    public class BeneficiariosBoletoEvento
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public int BeneficiarioBoletoId { get; set; }
        public virtual BeneficiarioBoleto BeneficiarioBoleto { get; set; }
        public int Desconto { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
