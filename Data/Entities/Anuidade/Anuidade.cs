/*
 * Defines one year's fee, with per-category deadlines and the boleto and card beneficiaries
 * attached to it.
 */
using System.Collections.Generic;

namespace Data.Entities.Anuidade
{
    public class Anuidade
    {
        /// <summary>
        /// Only AnuidadeCategoriaPrazos starts as an empty list; both beneficiary collections stay
        /// null until loaded or assigned.
        /// </summary>
        public Anuidade()
        {
            AnuidadeCategoriaPrazos = new List<AnuidadeCategoriaPrazo>();
        }

        public int Id { get; set; }
        public int AnoAnuidade { get; set; }
        public string Descricao { get; set; }
        public string AplicacoesEmProcesso { get; set; }
        public virtual ICollection<AnuidadeCategoriaPrazo> AnuidadeCategoriaPrazos { get; set; }
        public virtual ICollection<BeneficiariosBoletoAnuidade> BeneficiariosBoletoAnuidade { get; set; }
        public virtual ICollection<BeneficiariosCartaoAnuidade> BeneficiariosCartaoAnuidade { get; set; }
    }
}
