/*
 * Filter carrying a user id and an ApcId, both zero unless set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoApcAtividadesModelFilter
    {
        public int UsuarioId { get; set; }
        public int ApcId { get; set; }
    }
}
