/*
 * Notification for one user, with a read flag.
 */
using System;

namespace Data.Entities
{
    public class Notificacao
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Computed: EF leaves DataCadastro out of inserts and updates and reads the database value
        /// back, so a value set in code never reaches the row.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public DateTime DataCadastro { get; set; }
        public bool Lida { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
