/*
 * One email entry: an id, two text fields and a visibility flag, with no validation.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EmailModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool IsPublic { get; set; }
        public string EmailEnvioCobranca { get; set; }
    }
}
