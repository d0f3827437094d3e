/*
 * Generated annuity that links an AnuidadeModel and a UsuarioModel, each by id and by object. It
 * adds a nullable charge id, a charge token, a creation date and several status flags.
 */
using System;

namespace SgunModels.Models
{
    public class AnuidadeGeradaModel
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public AnuidadeModel Anuidade { get; set; }
        public int UsuarioId { get; set; }
        public UsuarioModel Usuario { get; set; }
        public int? CobrancaId { get; set; }
        public string TokenCobranca { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool GeradaEmLote { get; set; }
        public bool Inativa { get; set; }
        /// <summary>
        /// RepasseFebrasgo, ProcessandoRepasseFebrasgo and the nullable RepasseFebrasgoXmlId are
        /// independent fields; nothing here keeps them consistent.
        /// </summary>
        public bool RepasseFebrasgo { get; set; }
        public bool ProcessandoRepasseFebrasgo { get; set; }
        public int? RepasseFebrasgoXmlId { get; set; }
    }
}
