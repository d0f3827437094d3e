/*
 * Card beneficiary record with a description, a BeneficiarioCartaoType from Data.Entities, an
 * affiliation number, an access key, a processing URL, PagSeguro and sandbox flags, and a
 * PagSeguro email.
 */
using Data.Entities;

namespace SgunModels.Models
{
    public class BeneficiarioCartaoModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public BeneficiarioCartaoType BeneficiarioCartaoType { get; set; }
        public int NumeroAfiliacao { get; set; }
        public string ChaveAcesso { get; set; }
        public string UrlProcessamento { get; set; }
        public bool IsPagSeguro { get; set; }
        public bool IsSandbox { get; set; }
        public string EmailPagSeguro { get; set; }
    }
}
