/*
 * CNAB file record with name, file string, type, bank code, data and creation dates, a
 * manual-entry flag and a detail page. It also holds a status, a total, error and success detail
 * strings, the registering user and a receivable.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CnabModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Arquivo { get; set; }
        public string Tipo { get; set; }
        public string CodigoBanco { get; set; }
        public DateTime Data { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool CadastroManual { get; set; }
        public string CnabDetailPage { get; set; }
        /// <summary>
        /// Status is a bare int, and this class defines none of its codes.
        /// </summary>
        public int Status { get; set; }
        public decimal Total { get; set; }
        public string DetalhesErros { get; set; }
        public string DetalhesSucessos { get; set; }
        public string UsuarioCadastro { get; set; }
        public RecebivelModel Recebivel { get; set; }
    }
}
