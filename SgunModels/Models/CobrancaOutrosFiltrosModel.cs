/*
 * Extra charge filters in which every value can be left absent: text fields are strings, while
 * dates, ids and status are nullable, so each can stay null.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CobrancaOutrosFiltrosModel
    {
        public string Nome { get; set; }
        public string Cpf { get; set; }
        public string Cnpj { get; set; }
        public string RazaoSocial { get; set; }
        public string TokenCobranca { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public int? CobrancaId { get; set; }
        public int? EventoId { get; set; }
        public int? StatusCobranca { get; set; }
    }
}
