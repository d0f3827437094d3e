/*
 * Credit held by a user, of a TipoCredito with a decimal Valor, together with the records of its
 * use.
 */
using System.Collections.Generic;

namespace Data.Entities
{
    public class UsuarioCredito
    {
        /// <summary>
        /// CreditoUtilizados starts as an empty list, so a new credit has no uses.
        /// </summary>
        public UsuarioCredito()
        {
            CreditoUtilizados = new List<UsuarioCreditoUtilizado>();
        }

        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public TipoCredito Tipo { get; set; }
        public decimal Valor { get; set; }
        public virtual ICollection<UsuarioCreditoUtilizado> CreditoUtilizados { get; set; }
    }
}
