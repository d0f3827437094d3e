/*
 * Filter input for coupon searches by code, login and emission date range. The date bounds are
 * non-nullable, so unset bounds hold DateTime.MinValue.
 */
using System;

namespace Data.Entities.Evento
{
    public class CupomFiltro
    {
        public string CodigoCupom { get; set; }
        public string LoginUsuario { get; set; }
        public DateTime DataEmissaoInicio { get; set; }
        public DateTime DataEmissaoFinal { get; set; }
    }
}
