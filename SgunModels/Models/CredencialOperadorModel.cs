/*
 * Holds a user id, an operator flag and a print path string.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CredencialOperadorModel
    {
        public int IdUsuario { get; set; }
        public bool IsOperator { get; set; }
        public string PathPrint { get; set; }
    }
}
