/*
 * Summary row for a charge list: id, description, token, creation date, gross and net amounts,
 * integer status and the charged user.
 */
using System;

namespace SgunModels.Models
{
    public class CobrancaListaModel
    {
        public int Id { get; set; }
        public string DescricaoCobranca { get; set; }
        public string TokenCobranca { get; set; }
        public DateTime DataCadastro { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public int StatusCobranca { get; set; }
        public UsuarioCobrancaModel UsuarioCobranca { get; set; }
    }
}
