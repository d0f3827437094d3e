/*
 * Flat record of one registration: integer codes, name, badge, Crm and location text, plus an
 * Operador object; no field has a range check.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoCredencialModel
    {
        public int InscricaoId { get; set; }
        public int UsuarioId { get; set; }
        public int CategoriaId { get; set; }
        public int Associacao { get; set; }
        public int CategoriaResidente { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public int CobrarCredencial { get; set; }
        public int CobrarFormaPaga { get; set; }
        public string PathPrint { get; set; }
        /// <summary>
        /// Operador stays null until assigned, so code that reads it has to check for null first.
        /// </summary>
        public CredencialOperadorModel Operador { get; set; }
    }
}
