/*
 * Row shape for the cash report. Each property's Description attribute holds a display caption,
 * which code reading System.ComponentModel.DescriptionAttribute can use as a column header.
 */
using System;
using System.ComponentModel;

namespace SgunModels.Reports.Procedures
{
    public class GetCaixa
    {
        [Description("Nome")]
        public string Nome { get; set; }

        [Description("CPF")]
        public string CPF { get; set; }

        [Description("Descrição")]
        public string Descricao { get; set; }

        [Description("Forma de Pagamento")]
        public string FormaPagamento { get; set; }

        /// <summary>
        /// Value and payment date are nullable, so rows without payment data hold null here.
        /// </summary>
        [Description("Valor")]
        public decimal? Valor { get; set; }

        [Description("Data de Pagamento")]
        public DateTime? DataPagamento { get; set; }
    }
}
