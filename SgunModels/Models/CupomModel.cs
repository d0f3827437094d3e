/*
 * Coupon definition for an event with code, description, a nullable owner id, a category, issue
 * and validity dates and a registration count. It also has sponsored, type and annuity-grant
 * flags, a nullable percentage discount and an integer control type.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CupomModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public string CodigoIdentificador { get; set; }
        public string Descricao { get; set; }
        public int? ResponsavelCupomId { get; set; }
        public int CategoriaAssociado { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataValidade { get; set; }
        public int QuantidadeInscricoes { get; set; }
        public bool Patrocinado { get; set; }
        public bool Tipo { get; set; }
        public bool GanhaAnuidade { get; set; }
        public decimal? DescontoPorPorcentagem { get; set; }
        public int TipoControle { get; set; }
    }
}
