/*
 * User record with a code, an optional end date, and the OMS fields: income tax declaration,
 * council letter with its URL and two flags, CPF and Tego.
 */
using System;

namespace Data.Entities
{
    public class UsuarioEmAtendimento
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public DateTime? DataFim { get; set; }
        public string DeclaracaoImpostoRendaOMS { get; set; }
        public string CartaConselhoOMS { get; set; }
        public string URLCartaConselhoOMS { get; set; }
        public bool NaoCartaConselhoOMS { get; set; }
        public bool SolicitacaoCartaConselhoOMS { get; set; }
        public string CpfOMS { get; set; }
        public string TegoOMS { get; set; }
    }
}
