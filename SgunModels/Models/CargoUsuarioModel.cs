/*
 * Assigns a role id to a user id, with a start DateTime.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CargoUsuarioModel
    {
        public int UsuarioId { get; set; }
        public int CargoId { get; set; }
        public DateTime DataIni { get; set; }
    }
}
