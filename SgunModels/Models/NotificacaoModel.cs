/*
 * A notice with an id, text, a creation date and a Lida flag that defaults to false.
 */
using System;

namespace SgunModels.Models
{
    public class NotificacaoModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool Lida { get; set; }
    }
}
