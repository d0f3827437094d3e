/*
 * Links a card beneficiary to an event, with an active flag, a creation date and an integer
 * Parcelas count for that event.
 */
using System;
using Data.Entities.Global;

namespace Data.Entities.Evento
{
    public class BeneficiariosCartaoEvento
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public virtual BeneficiarioCartao BeneficiarioCartao { get; set; }
        public int Parcelas { get; set; }
        public bool StatusAtivo { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
