/*
 * Records one service call: its time, its application, service and method, and its parameters as
 * one string.
 */
using System;

namespace Data.Entities
{
    public class Log
    {
        public int Id { get; set; }
        public virtual Aplicacao Aplicacao { get; set; }
        public DateTime Data { get; set; }
        public string Servico { get; set; }
        public string Metodo { get; set; }
        public string Parametros { get; set; }
    }
}
