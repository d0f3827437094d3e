/*
 * Registration-control report parameters: an event id, an optional date, and Path and Link
 * strings.
 */
using System;

namespace SgunModels.Models
{
    public class RelControleInscricoesModel
    {
        public int EventoId { get; set; }
        public DateTime? Data { get; set; }
        public string Path { get; set; }
        public string Link { get; set; }
    }
}
