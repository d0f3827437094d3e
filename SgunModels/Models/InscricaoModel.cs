/*
 * Registration record that mixes stored values with display text: numeric ids and amounts sit
 * beside string copies of the person's and the event's address and contact details. The nested
 * UsuarioEvento, Evento and Acompanhantes start null.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InscricaoModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public int UsuarioEventoId { get; set; }
        public int TipoAssociacao { get; set; }
        public int FormaPagamento { get; set; }
        /// <summary>
        /// ValorBruto, ValorLiquido and ValorCredito are set independently; nothing here derives
        /// one from the others or from PorcentagemDescontoCupom.
        /// </summary>
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal ValorCredito { get; set; }
        public DateTime DataCadastro { get; set; }
        public string CodigoIdentificadorCupom { get; set; }
        public decimal PorcentagemDescontoCupom { get; set; }
        public string NecessidadeEspecial { get; set; }
        public bool PresencaEvento { get; set; }
        public bool Inativa { get; set; }
        public string Inscricao { get; set; }
        public string Tipo { get; set; }
        public string Categoria { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Endereco { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Cep { get; set; }
        /// <summary>
        /// Data is a string, so any date it holds keeps the format that the code filling it chose.
        /// </summary>
        public string Data { get; set; }
        public string Descricao { get; set; }
        public string DescricaoEvento { get; set; }
        public string EnderecoEvento { get; set; }
        public string BairroEvento { get; set; }
        public string CidadeEvento { get; set; }
        public string EstadoEvento { get; set; }
        public string TelefoneEvento { get; set; }
        public string TokenCobranca { get; set; }
        public int StatusCobranca { get; set; }
        public int AcompanhantesRestantes { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ReceberCrachaEmCasa { get; set; }
        public UsuarioEventoModel UsuarioEvento { get; set; }
        /// <summary>
        /// EventoModel lists its InscricaoModel entries, so setting Evento on an entry inside that
        /// same list forms a reference cycle that a serializer would follow.
        /// </summary>
        public EventoModel Evento { get; set; }
        public List<AcompanhanteModel> Acompanhantes { get; set; }
    }
}
