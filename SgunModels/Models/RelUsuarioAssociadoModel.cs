/*
 * Links a user to an association category over a period, with the category object, specialty, up
 * to three document paths and the validation outcome. DataIni is required, while DataFim, the
 * document send date and the validation fields are nullable, so an open link or an unreviewed
 * submission shows as null.
 */
using System;

namespace SgunModels.Models
{
    public class RelUsuarioAssociadoModel
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int AssociadoId { get; set; }
        public AssociadoModel Associado { get; set; }
        public DateTime DataIni { get; set; }
        public DateTime? DataFim { get; set; }
        public string Especialidade { get; set; }
        public string PathDocumentoComprobatorio { get; set; }
        public string PathDocumentoComprobatorio2 { get; set; }
        public string PathDocumentoComprobatorio3 { get; set; }
        public DateTime? DataEnvioDocumento { get; set; }
        /// <summary>
        /// This is an integer code, not an enum, and it stays null when no validation value is
        /// recorded.
        /// </summary>
        public int? ValidacaoGarnezo { get; set; }
        public DateTime? DataValidacaoGarnezo { get; set; }
        public string MotivoReprovacao { get; set; }
    }
}
