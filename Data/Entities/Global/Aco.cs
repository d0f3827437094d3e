/*
 * Stores a test session: a Value string, the person's CPF and name, start and end times, place,
 * score and time as strings, and the session creation time.
 */
using System;

namespace Data.Entities.Global
{
    public class Aco
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string CPF { get; set; }
        public string Nome { get; set; }
        public DateTime DataHoraInicioTeste { get; set; }
        public DateTime DataHoraTerminoTeste { get; set; }
        public string LocalTeste { get; set; }
        public string Score { get; set; }
        public string Tempo { get; set; }
        public DateTime SessionDateCreated { get; set; }
    }
}
