/*
 * Defines an event coupon. It has a code, a validity window and the number of registrations it
 * covers. Flags mark sponsorship, type and whether it grants the fee. It may carry an optional
 * percentage discount and a control mode. The coupon is addressed to recipient logins and linked
 * to UsuarioCobranca rows.
 */
using System;
using System.Collections.Generic;
using Data.Entities.Financeiro;

namespace Data.Entities.Evento
{
    public class Cupom
    {
        /// <summary>
        /// Only DestinatarioCupom starts as an empty list; UsuariosCobranca stays null until loaded
        /// or assigned.
        /// </summary>
        public Cupom()
        {
            DestinatarioCupom = new List<DestinatarioCupom>();
        }

        public int Id { get; set; }
        public string CodigoIdentificador { get; set; }
        public string Descricao { get; set; }
        public int EventoId { get; set; }
        public virtual Evento Evento { get; set; }
        /// <summary>
        /// Nullable, so a coupon can exist with no responsible user.
        /// </summary>
        public int? ResponsavelCupomId { get; set; }
        public virtual Usuario ResponsavelCupom { get; set; }
        public int CategoriaAssociado { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataValidade { get; set; }
        public int QuantidadeInscricoes { get; set; }
        public bool Patrocinado { get; set; }
        public bool Tipo { get; set; }
        public bool GanhaAnuidade { get; set; }
        /// <summary>
        /// Nullable, so a coupon may carry no percentage discount at all.
        /// </summary>
        public decimal? DescontoPorPorcentagem { get; set; }
        public TipoControleCupom TipoControle { get; set; }
        public virtual ICollection<DestinatarioCupom> DestinatarioCupom { get; set; }
        public virtual ICollection<UsuarioCobranca> UsuariosCobranca { get; set; }
    }
}
