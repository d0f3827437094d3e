/*
 * Annuity year and description, with the lists of boleto and card beneficiary links attached to
 * it.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AnuidadeModel
    {
        public int Id { get; set; }
        public int AnoAnuidade { get; set; }
        public string Descricao { get; set; }
        public List<BeneficiariosBoletoAnuidadeModel> BeneficiariosBoletoAnuidade { get; set; }
        public List<BeneficiariosCartaoAnuidadeModel> BeneficiariosCartaoAnuidade { get; set; }
    }
}
