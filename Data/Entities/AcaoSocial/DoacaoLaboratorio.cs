/*
 * Stores a company donation identified by CNPJ, with contact details, an amount and a sent-e-mail
 * flag. CobrancaId is a non-nullable int, so each row references a Cobranca.
 */
using System;
using Data.Entities.Financeiro;

namespace Data.Entities.AcaoSocial
{
    public class DoacaoLaboratorio
    {
        public int Id { get; set; }
        public string Cnpj { get; set; }
        public string Contato { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public decimal ValorDoacao { get; set; }
        public int CobrancaId { get; set; }
        public virtual Cobranca Cobranca { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool EmailEnviado { get; set; }
    }
}
