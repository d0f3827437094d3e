/*
 * Assigns a Cargo to a user from DataIni onward. DataFim is nullable, so a period may have no end
 * date.
 */
using System;

namespace Data.Entities
{
    public class CargoUsuario
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int CargoId { get; set; }
        public virtual Cargo Cargo { get; set; }
        public DateTime DataIni { get; set; }
        public DateTime? DataFim { get; set; }
    }
}
