/*
 * Keeps one Cnab file record: name, type, bank code, date, content as text in Arquivo and as bytes
 * in Stream, processing Status, error and success details, a manual flag, and links to a Usuario
 * and a Recebivel.
 */
using System;

namespace Data.Entities.Financeiro
{
    public class Cnab
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Arquivo { get; set; }
        public string Tipo { get; set; }
        public string CodigoBanco { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// Computed: the database supplies this value on insert and update, and values set in code
        /// are not written.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public DateTime DataCadastro { get; set; }
        public DateTime? DataModificado { get; set; }
        public bool CadastroManual { get; set; }
        public string CnabDetailPage { get; set; }
        /// <summary>
        /// An unset Status is 0, not AguardandoProcessamento (1), so a new record must set it to be
        /// in the first stage.
        /// </summary>
        public CnabStatus Status { get; set; }
        public string DetalhesErros { get; set; }
        public string DetalhesSucessos { get; set; }
        public byte[] Stream { get; set; }
        public virtual Usuario Usuario { get; set; }
        public virtual Recebivel Recebivel { get; set; }
    }
}
