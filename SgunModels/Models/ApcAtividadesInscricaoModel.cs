/*
 * Links one user to one activity by their two ids.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ApcAtividadesInscricaoModel
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int AtividadeId { get; set; }
    }
}
