/*
 * A charge issued to a UsuarioCobranca, holding origin, description, coupon code, amounts, dates,
 * status, flags and external payment references. It links to the Pagamento made against it, to
 * transaction logs and notifications, and to the AnuidadeGerada and DoacaoLaboratorio records that
 * refer to it.
 */
using System;
using System.Collections.Generic;
using Data.Entities.AcaoSocial;
using Data.Entities.Anuidade;

namespace Data.Entities.Financeiro
{
    public class Cobranca
    {
        public int Id { get; set; }
        public int AplicacaoId { get; set; }
        public string OrigemCobranca { get; set; }
        public string DescricaoCobranca { get; set; }
        public string CodigoIdentificadorCupomDesconto { get; set; }
        /// <summary>
        /// Computed by the database: assignments in code are not saved, and the stored value is
        /// read back after insert or update.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public string TokenCobranca { get; set; }
        public string Atendente { get; set; }
        public string Observacoes { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime? DataAtualizacao { get; set; }
        public DateTime? DataCobranca { get; set; }
        public DateTime? DataPagamento { get; set; }
        /// <summary>
        /// A plain int, not an enum, so any integer is accepted.
        /// </summary>
        public int TipoRecebimentoCobranca { get; set; }
        /// <summary>
        /// Five amounts stored as set; nothing here derives ValorLiquido from ValorBruto,
        /// ValorDesconto and ValorCredito.
        /// </summary>
        public decimal ValorBruto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorCredito { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal ValorSemParcelamento { get; set; }
        /// <summary>
        /// Several StatusCobranca names share a value, e.g. Pago and Paga are both 3, so compare
        /// values rather than names.
        /// </summary>
        public StatusCobranca StatusCobranca { get; set; }
        /// <summary>
        /// Inativa and IsDeleted are separate flags; neither is set from the other here.
        /// </summary>
        public bool Inativa { get; set; }
        public bool IsDeleted { get; set; }
        public bool ManuallyEdited { get; set; }
        public bool HasSentEmail { get; set; }
        public string ReferencePagSeguro { get; set; }
        public string TransactionCode { get; set; }
        public string LinkPagamentoPagSeguro { get; set; }
        public int UsuarioCobrancaId { get; set; }
        /// <summary>
        /// Uses the UsuarioCobrancaId key and is the inverse of UsuarioCobranca.Cobrancas;
        /// UsuarioResponsavel below is a second reference to the same type with no key property
        /// here.
        /// </summary>
        public virtual UsuarioCobranca UsuarioCobranca { get; set; }
        public virtual UsuarioCobranca UsuarioResponsavel { get; set; }
        /// <summary>
        /// Pagamento points back through its own Cobranca property; setting one side does not set
        /// the other.
        /// </summary>
        public virtual Pagamento Pagamento { get; set; }
        public virtual ICollection<LogTransacao> LogTransacao { get; set; }
        public virtual ICollection<NotificacaoPagSeguro> NotificacoesPagSeguro { get; set; }
        public virtual ICollection<AnuidadeGerada> AnuidadeGeradas { get; set; }
        public virtual ICollection<DoacaoLaboratorio> DoacaoLaboratorio { get; set; }
    }
}
