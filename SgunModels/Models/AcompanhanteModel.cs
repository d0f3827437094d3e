/*
 * Companion entry with an id, a name, the registration id it belongs to, and a paid flag.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AcompanhanteModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int InscricaoId { get; set; }
        public bool Pago { get; set; }
    }
}
