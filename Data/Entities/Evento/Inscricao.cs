/*
 * Records one person's registration in an event, linking the Evento and the UsuarioEvento through
 * their integer keys. It also stores category, association type, payment option, amounts, coupon
 * data, attendance, certificate printing and badge state. The constructor fills only
 * Acompanhantes, so other references and collections start null on a new instance.
 */
using System;
using System.Collections.Generic;
using Data.Entities.Financeiro;

namespace Data.Entities.Evento
{
    public class Inscricao
    {
        public Inscricao()
        {
            // Starts Acompanhantes as an empty list so code can add companions to a new
            // registration without a null check; assigning the property later replaces this list.
            Acompanhantes = new List<Acompanhante>();
        }

        public int Id { get; set; }
        public int EventoId { get; set; }
        public virtual Evento Evento { get; set; }
        public int UsuarioEventoId { get; set; }
        public virtual UsuarioEvento UsuarioEvento { get; set; }
        public int CategoriaAssociado { get; set; }
        public int CaegoriaResidente { get; set; }
        public TipoAssociacaoE TipoAssociacao { get; set; }
        public OpcaoPagamento FormaPagamento { get; set; }
        /// <summary>
        /// The three amounts are stored as set; nothing here derives ValorLiquido from ValorBruto
        /// and ValorCredito.
        /// </summary>
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal ValorCredito { get; set; }
        public DateTime DataCadastro { get; set; }
        public string Atendente { get; set; }
        public string Observacao { get; set; }
        public string NecessidadeEspecial { get; set; }
        /// <summary>
        /// IsInvalid and Inativa are independent flags; setting one does not change the other.
        /// </summary>
        public bool IsInvalid { get; set; }
        public bool Inativa { get; set; }
        public string CodigoIdentificadorCupom { get; set; }
        public decimal PorcentagemDescontoCupom { get; set; }
        public string TokenCobranca { get; set; }
        public bool PresencaEvento { get; set; }
        public bool StatusImpressaoCertificado { get; set; }
        public bool StatusImpressaoCertificadoCna { get; set; }
        /// <summary>
        /// Nullable, so a registration can have no date here whatever the two bool print flags
        /// above say.
        /// </summary>
        public DateTime? PrimeiraImpressaoCertificado { get; set; }
        /// <summary>
        /// Nullable bool gives three states, and callers must treat null apart from false.
        /// </summary>
        public bool? ReceberCrachaEmCasa { get; set; }
        public DateTime? EntregaCrachaSge { get; set; }
        public int InscricaoSGEId { get; set; }
        public int CredenciaisRetiradas { get; set; }
        /// <summary>
        /// Nullable key: a registration may have no BeneficiariosBoletoEvento, and then the
        /// navigation below is null.
        /// </summary>
        public int? BeneficiariosBoletoEventoId { get; set; }
        public virtual BeneficiariosBoletoEvento BeneficiariosBoletoEvento { get; set; }
        public int? BeneficiariosCartaoEventoId { get; set; }
        public virtual LocalEventoMultiplo LocalEventoMultiplo { get; set; }
        /// <summary>
        /// Not set by the constructor, unlike Acompanhantes, so it is null on a new instance until
        /// assigned.
        /// </summary>
        public virtual ICollection<BeneficiarioBoletoInscricaoStatus> BeneficiariosBoletoInscricaoStatus { get; set; }
        public virtual ICollection<Acompanhante> Acompanhantes { get; set; }
    }
}
