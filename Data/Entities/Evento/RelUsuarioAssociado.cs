/*
 * Links a Usuario to an Associado over a period and tracks the document and validation workflow:
 * when documents were sent, the ValidacaoGarnezo result and its date, the yearly update date and a
 * rejection reason.
 */
using System;
using Data.Entities.Global;

namespace Data.Entities
{
    public class RelUsuarioAssociado
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public int AssociadoId { get; set; }
        public virtual Associado Associado { get; set; }
        public bool IsAgregado { get; set; }
        /// <summary>
        /// Nullable enum, so a link can exist with no validation result.
        /// </summary>
        public ValidacaoGarnezo? ValidacaoGarnezo { get; set; }
        public DateTime DataIni { get; set; }
        /// <summary>
        /// DataFim is nullable while DataIni is not, so every link has a start but may lack an end.
        /// </summary>
        public DateTime? DataFim { get; set; }
        public DateTime? DataAtualizacaoAnual { get; set; }
        public DateTime? DataEnvioDocumento { get; set; }
        public DateTime? DataValidacaoGarnezo { get; set; }
        public string MotivoReprovacao { get; set; }
        /// <summary>
        /// Up to three document paths, kept as separate columns rather than a collection.
        /// </summary>
        public string PathDocumentoComprobatorio { get; set; }
        public string PathDocumentoComprobatorio2 { get; set; }
        public string PathDocumentoComprobatorio3 { get; set; }
    }
}
