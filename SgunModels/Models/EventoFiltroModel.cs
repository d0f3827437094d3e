/*
 * Search criteria for events. The two DateTime bounds are non-nullable, so an unset bound reads
 * DateTime.MinValue, and a reader cannot tell it apart from an explicit minimum.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoFiltroModel
    {
        public string LoginUsuario { get; set; }
        public string Descricao { get; set; }
        public DateTime DataInicioEvento { get; set; }
        public DateTime DataFinalEvento { get; set; }
        public string AgenciaBoleto { get; set; }
        public string ContaCorrenteBoleto { get; set; }
        public int NumeroAfiliacaoCartao { get; set; }
        public string CodigoCupom { get; set; }
        public string NomeLocal { get; set; }
    }
}
