/*
 * Links a user to a non-member record over a period. The link holds up to three proof document
 * paths and the validation state of those documents.
 */
using System;
using Data.Entities.Evento;
using Data.Entities.Global;

namespace Data.Entities
{
    public class RelUsuarioNaoAssociado
    {
        /// <summary>
        /// Lets EF create instances when loading rows. Unlike the two-argument constructor, it sets
        /// nothing.
        /// </summary>
        public RelUsuarioNaoAssociado()
        {
        }

        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public int NaoAssociadoId { get; set; }
        public virtual NaoAssociado NaoAssociado { get; set; }
        public DateTime DataIni { get; set; }
        /// <summary>
        /// A null DataFim leaves the link open-ended.
        /// </summary>
        public DateTime? DataFim { get; set; }
        public string Especialidade { get; set; }
        public string PathDocumentoComprobatorio { get; set; }
        public string PathDocumentoComprobatorio2 { get; set; }
        public string PathDocumentoComprobatorio3 { get; set; }
        public DateTime? DataEnvioDocumento { get; set; }
        /// <summary>
        /// Null means no validation has been recorded yet, which is distinct from Pendente (0).
        /// </summary>
        public ValidacaoGarnezo? ValidacaoGarnezo { get; set; }
        public DateTime? DataValidacaoGarnezo { get; set; }
        public string MotivoReprovacao { get; set; }

        /// <summary>
        /// Starts the link at the current local time and leaves all other fields null.
        /// </summary>
        public RelUsuarioNaoAssociado(int usuarioId, int naoAssociadoId)
        {
            UsuarioId = usuarioId;
            NaoAssociadoId = naoAssociadoId;
            DataIni = DateTime.Now;
        }
    }
}
