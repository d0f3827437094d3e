/*
 * Holds one report row; every property carries a Description attribute with a Portuguese label
 * that code can read by reflection.
 */
using System;
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetCupom
    {
        /// <summary>
        /// The label given here is "Cupom", not the property name.
        /// </summary>
        [Description("Cupom")]
        public string CodigoIdentificador { get; set; }

        [Description("Descrição")]
        public string Descricao { get; set; }

        [Description("Categoria")]
        public string Categoria { get; set; }

        [Description("Responsável")]
        public string Responsavel { get; set; }

        /// <summary>
        /// Nullable, so a row without this date stays null rather than DateTime.MinValue.
        /// </summary>
        [Description("Data de Emissão")]
        public DateTime? DataEmissao { get; set; }

        [Description("Data de Validade")]
        public DateTime? DataValidade { get; set; }

        [Description("Quantidade de Inscrições")]
        public int? QuantidadeInscricoes { get; set; }

        [Description("Utilizados")]
        public int? Utilizados { get; set; }
    }
}
