/*
 * Stores an uploaded fee import file with its bytes, its processing status and text details of
 * errors and successes.
 */
using System;

namespace Data.Entities.Anuidade
{
    public class ImportaAnuidade
    {
        public int Id { get; set; }
        public string Arquivo { get; set; }
        public byte[] Stream { get; set; }
        public ImportaAnuidadeStatus Status { get; set; }
        public string DetalhesErros { get; set; }
        public string DetalhesSucessos { get; set; }
        /// <summary>
        /// Marked Computed, so Entity Framework never writes DataCadastro; it reads the database
        /// value back after saving.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public DateTime DataCadastro { get; set; }
        public DateTime? DataModificado { get; set; }
    }
}
