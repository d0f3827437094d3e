/*
 * A manual electronic charge for an event and user, with gross and net amounts, due date, an
 * optional ResponsavelId, a HashPagseguro string and a TokenCobranca.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class CobrancaManualEletronico
    {
        public int Id { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public DateTime DataVencimento { get; set; }
        public int EventoId { get; set; }
        public int UsuarioId { get; set; }
        public int? ResponsavelId { get; set; }
        public string HashPagseguro { get; set; }
        public string TokenCobranca { get; set; }
    }
}
