/*
 * Two string filters; TipoAssociacaoId holds an id as text rather than as an int.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FiltroExportarUsuarioModel
    {
        public string Associacao { get; set; }
        public string TipoAssociacaoId { get; set; }
    }
}
