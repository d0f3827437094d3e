/*
 * Coupon list row with ids, description, recipient, event name, owner, code, category, association
 * type, issue and validity dates, a nullable percentage discount, and sponsorship and batch text.
 */
using System;

namespace SgunModels.Models
{
    public class CupomItemListModel
    {
        public int Id { get; set; }
        public int EventoId { get; set; }
        public string Descricao { get; set; }
        public string InscritoPara { get; set; }
        public string Evento { get; set; }
        public string ResponsavelCupom { get; set; }
        public string CodigoIdentificador { get; set; }
        public int CategoriaAssociado { get; set; }
        public int TipoAssociacao { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataValidade { get; set; }
        public decimal? DescontoPorPorcentagem { get; set; }
        /// <summary>
        /// Patrocinado is a string here, whereas CupomModel keeps it as a bool.
        /// </summary>
        public string Patrocinado { get; set; }
        public string Lote { get; set; }
        public bool CanEdit { get; set; }
        public bool CanEditLote { get; set; }
    }
}
