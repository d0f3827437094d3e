using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    // Copied by name into CobrancaFiltro (GetListCobrancaByFilter, GetAllCobrancaByFilter): a string left out stays out of
    // its enums, and the search text is the login or name searched.
    [Newtonsoft.Json.JsonObject(ItemNullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public class BuscaAvancadaCobrancaFiltroModel
    {
        public string LoginUsuario => Busca;
        public int AplicacaoId { get; set; }
        public string Associacao { get; set; }
        public string Busca { get; set; }
        public DateTime DataCadastroInicial { get; set; }
        public DateTime DataCadastroFinal { get; set; }
        public DateTime DataPagamentoInicial { get; set; }
        public DateTime DataPagamentoFinal { get; set; }
        public DateTime DataVencimentoInicial { get; set; }
        public DateTime DataVencimentoFinal { get; set; }
        public bool? Inativa { get; set; }
        public bool IsBuscaAvancada { get; set; }
        public string OpcaoPagamento { get; set; }
        public int Regional { get; set; }
        public string StatusCobranca { get; set; }
        public string TipoAssociacao { get; set; }
        public string TipoBuscaCobranca { get; set; }
        public string TipoCobranca { get; set; }
        public int UsuarioId { get; set; }
    }
}
