/*
 * Per-user statistics: credits used and acquired as decimals, counts of annual fees, event
 * registrations and partner registrations, the names of open events and the number of pending
 * charges.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UsuarioEstatisticasModel
    {
        public decimal CreditosUtilizados { get; set; }
        public decimal CreditosAdquiridos { get; set; }
        public int Anuidades { get; set; }
        public int InscricoesEventos { get; set; }
        public int InscricoesParceiros { get; set; }
        public List<string> EventosAbertos { get; set; }
        public int NumberCobrancasPendentes { get; set; }
    }
}
