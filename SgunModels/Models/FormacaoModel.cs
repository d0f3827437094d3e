/*
 * One entry with type and description text, a year, and a nullable FaculdadeId that stays null
 * when no id is set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class FormacaoModel
    {
        public int Id { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public int Ano { get; set; }
        public int? FaculdadeId { get; set; }
    }
}
