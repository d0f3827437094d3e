/*
 * Annual-fee dashboard assembled from the other statistics models. It holds paid-up counts for
 * associates and non-associates, the associate count by regional, receivable and received totals
 * overall and by regional, and user counts. Each section is a separate reference that may be null.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Reports
{
    public class EstatisticasAnuidadeModel
    {
        public EstatisticaInAdimplenteModel Associados { get; set; }
        public EstatisticaInAdimplenteModel NaoAssociados { get; set; }
        public EstatisticaInAdimplenteModel AssociadosByRegional { get; set; }
        public EstatisticaFormaPagamentoModel Receber { get; set; }
        public EstatisticaFormaPagamentoModel Recebido { get; set; }
        public EstatisticaFormaPagamentoModel ReceberByRegional { get; set; }
        public EstatisticaFormaPagamentoModel RecebidoByRegional { get; set; }
        public EstatisticaUsuariosModel Usuarios { get; set; }
    }
}
