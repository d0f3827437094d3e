/*
 * One row behind annual-fee statistics, with user id, login, regional and association type, plus
 * optional validation, charge, update date, net value, charge status and payment option. Every
 * charge-related field is nullable, so a user with no charge yields nulls rather than default
 * values.
 */
using Data.Entities.Financeiro;
using Data.Entities.Global;
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticaAnuidadeBaseModel
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Regional { get; set; }
        public int? AssociadoId { get; set; }
        public string Tipo { get; set; }
        public ValidacaoGarnezo? ValidacaoGarnezo { get; set; }
        public int? CobrancaId { get; set; }
        public DateTime? DataAtualizacao { get; set; }
        public decimal? ValorLiquido { get; set; }
        public StatusCobranca? StatusCobranca { get; set; }
        public OpcaoPagamento? OpcaoPagamento { get; set; }
    }
}
