/*
 * Certificate data that joins user and event ids and a work id with its IsTrabalho flag. It adds a
 * template name, a CNA flag and score, the user's login and name, a category, and the event's
 * dates and description.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CertificadoModel
    {
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
        public bool IsTrabalho { get; set; }
        /// <summary>
        /// TrabalhoId is a plain int, so it is 0, not null, when never assigned.
        /// </summary>
        public int TrabalhoId { get; set; }
        public string Modelo { get; set; }
        public bool IsCna { get; set; }
        public string LoginUsuario { get; set; }
        public string NomeUsuario { get; set; }
        public int CategoriaAssociado { get; set; }
        public DateTime DataInicioEvento { get; set; }
        public DateTime DataTerminoEvento { get; set; }
        public string DescricaoEvento { get; set; }
        public int PontuacaoCNA { get; set; }
    }
}
