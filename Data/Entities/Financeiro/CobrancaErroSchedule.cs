/*
 * Logs an error raised while handling a Cobranca: class and method names, description, the three
 * Gerenciador strings, the user name and the time it was added.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class CobrancaErroSchedule
    {
        public int Id { get; set; }
        public string Classe { get; set; }
        public string Metodo { get; set; }
        public string Descricao { get; set; }
        public string GerenciadorEmail { get; set; }
        public string GerenciadorInscricao { get; set; }
        public string GerenciadorRecurso { get; set; }
        public string NomeDeUsuario { get; set; }
        public DateTime DataInclusao { get; set; }
        public virtual Cobranca Cobranca { get; set; }
    }
}
