/*
 * Records one fee charge generated for a user against an Anuidade. The row links the Cobranca, the
 * boleto issuer and the boleto or card beneficiary used, and it carries flags for batch generation
 * and inactivity. Its transfer to Febrasgo is tracked by two flags plus a link to the
 * RepasseFebrasgoXml batch that includes it. Per-beneficiary active states hang off the two status
 * collections.
 */
using System;
using System.Collections.Generic;
using Data.Entities.Financeiro;

namespace Data.Entities.Anuidade
{
    public class AnuidadeGerada
    {
        public int Id { get; set; }
        public int AnuidadeId { get; set; }
        public virtual Anuidade Anuidade { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        /// <summary>
        /// The charge, token, issuer and beneficiary links are all optional, so a row can be saved
        /// before any payment detail is known.
        /// </summary>
        public int? CobrancaId { get; set; }
        public virtual Cobranca Cobranca { get; set; }
        public string TokenCobranca { get; set; }
        public int? CedenteBoletoId { get; set; }
        public virtual CedenteBoleto CedenteBoleto { get; set; }
        public int? BeneficiariosBoletoAnuidadeId { get; set; }
        public virtual BeneficiariosBoletoAnuidade BeneficiariosBoletoAnuidade { get; set; }
        public int? BeneficiariosCartaoAnuidadeId { get; set; }
        public virtual BeneficiariosCartaoAnuidade BeneficiariosCartaoAnuidade { get; set; }
        public DateTime DataCadastro { get; set; }
        public bool GeradaEmLote { get; set; }
        public bool Inativa { get; set; }
        /// <summary>
        /// RepasseFebrasgo and ProcessandoRepasseFebrasgo are independent booleans, and
        /// RepasseFebrasgoXmlId stays null until a batch is assigned.
        /// </summary>
        public bool RepasseFebrasgo { get; set; }
        public bool ProcessandoRepasseFebrasgo { get; set; }
        public int? RepasseFebrasgoXmlId { get; set; }
        public virtual RepasseFebrasgoXml RepasseFebrasgoXml { get; set; }
        public virtual ICollection<BeneficiarioBoletoAnuidadeGeradaStatus> BeneficiariosBoletoAnuidadeGeradaStatus { get; set; }
        public virtual ICollection<BeneficiarioCartaoAnuidadeGeradaStatus> BeneficiariosCartaoAnuidadeGeradaStatus { get; set; }
    }
}
