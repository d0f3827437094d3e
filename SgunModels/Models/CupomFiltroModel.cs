/*
 * Coupon filter and listing data: event, category, owner, coupon and batch ids, a batch name, and
 * participant and user names and logins. It adds detail date bounds, an expiry, days left, batch
 * size, event details, a link, a path and a keyword.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CupomFiltroModel
    {
        public int EventoId { get; set; }
        public int CategoriaId { get; set; }
        public int ResponsavelId { get; set; }
        public string Sigla { get; set; }
        public int Cupom_Id { get; set; }
        public int LoteCupom_Id { get; set; }
        public string NomeLote { get; set; }
        public string UsuarioParticipante { get; set; }
        public string LoginParticipante { get; set; }
        public string NomeUsuario { get; set; }
        public string LoginUsuario { get; set; }
        /// <summary>
        /// These two batch detail dates are strings, while DataTimeVencido is a DateTime, so
        /// comparing them needs parsing first.
        /// </summary>
        public string DataInicialLoteDetalhe { get; set; }
        public string DataFinalLoteDetalhe { get; set; }
        public DateTime DataTimeVencido { get; set; }
        public int DiasRestantes { get; set; }
        public int QuantidadeLote { get; set; }
        /// <summary>
        /// IdEvento is a field separate from EventoId; setting one leaves the other unchanged.
        /// </summary>
        public int IdEvento { get; set; }
        public string DescricaoEvento { get; set; }
        public string Link { get; set; }
        public string Path { get; set; }
        public string PalavraChave { get; set; }
    }
}
