/*
 * Holds one imported stock row as a flat record, with no navigation properties. Delivery address,
 * distributor, pharmacy or hospital, product and lot fields all sit side by side, so each row
 * stands alone.
 */
using System;

namespace Data.Entities.Global
{
    public class RegistroImportacaoEstoque
    {
        public int Id { get; set; }
        public int CodigoOltp { get; set; }
        public string BairroEntrega { get; set; }
        public string CidadeEntrega { get; set; }
        public string CompletoEntrega { get; set; }
        public string EstadoEntrega { get; set; }
        public string NomeLogradouroEntrega { get; set; }
        public string NumeroEntrega { get; set; }
        public string PaisEntrega { get; set; }
        public string TipoLogradouroEntrega { get; set; }
        public string CodigoAnvisa { get; set; }
        public string CodigoDistribuidor { get; set; }
        public string CodigoFarmaciaHospital { get; set; }
        public string CodigoProduto { get; set; }
        /// <summary>
        /// These dates are non-nullable, so a row with no lot or validity date still carries some
        /// DateTime value.
        /// </summary>
        public DateTime DataLote { get; set; }
        public DateTime DataValidadeLote { get; set; }
        /// <summary>
        /// This is a plain integer link to a stock product. With no navigation property, loading
        /// the EstoqueProduto takes a separate query by this value.
        /// </summary>
        public int EstoqueProdutoId { get; set; }
        public string NomeDistribuidor { get; set; }
        public string NomeFarmaciaHospital { get; set; }
        public string NomeProduto { get; set; }
        public string NomeReduzidoFarmaciaHospital { get; set; }
        public string NumeroLote { get; set; }
        public int QuantidadeLote { get; set; }
        public int QuantidadeVolumeLote { get; set; }
        public string TipoDistribuidor { get; set; }
        public string TipoFarmaciaHospital { get; set; }
        public string TipoLog { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAlteracao { get; set; }
    }
}
