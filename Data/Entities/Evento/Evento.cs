/*
 * Defines an event. It holds the event's own dates, the online registration window and its
 * deadlines, limits on places and companions, and option and visibility flags. The venue comes
 * either from a required LocalEvento or from multiple addresses. The event is linked to APC
 * settings, per-category pricing deadlines, coupons, registrations, payment beneficiaries,
 * materials, papers, certificate templates and released users.
 */
using System;
using System.Collections.Generic;

namespace Data.Entities.Evento
{
    public class Evento
    {
        /// <summary>
        /// Only CategoriaPrazoEvento and Cupons start as empty lists; the other collections are
        /// null until loaded or assigned, so code adding to them must create them first.
        /// </summary>
        public Evento()
        {
            CategoriaPrazoEvento = new List<EventoCategoriaPrazo>();
            Cupons = new List<Cupom>();
        }

        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Observacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public DateTime DataInicialInscricoesInternet { get; set; }
        public DateTime DataFinalInscricoesInternet { get; set; }
        public DateTime DataLimiteAcompanhantes { get; set; }
        /// <summary>
        /// Both the badge delivery and the electronic manual deadlines are nullable, so either may
        /// be unset.
        /// </summary>
        public DateTime? DataLimiteEntregaCracha { get; set; }
        public DateTime? DataLimiteManualEletronico { get; set; }
        public bool EntregaCrachaEmCasa { get; set; }
        public bool HasAcompanhantes { get; set; }
        public bool InscricaoNoLocal { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsHidden { get; set; }
        public bool LiberarPresenca { get; set; }
        public bool MultiplosEnderecos { get; set; }
        public int NumeroAcompanhantes { get; set; }
        public int NumeroVagas { get; set; }
        public string PathImagemCertificado { get; set; }
        public int PontuacaoCna { get; set; }
        public decimal ValorAcompanhante { get; set; }
        public decimal ValorSegundaViaCracha { get; set; }
        /// <summary>
        /// An event can require a prior registration in another Evento, given by this nullable
        /// self-reference.
        /// </summary>
        public int? RequerInscricaoEventoId { get; set; }
        public virtual Evento RequerInscricaoEvento { get; set; }
        /// <summary>
        /// LocalEventoId is a non-nullable int, so every event references a LocalEvento even when
        /// MultiplosEnderecos is set.
        /// </summary>
        public int LocalEventoId { get; set; }
        public virtual LocalEvento LocalEvento { get; set; }
        public virtual EnderecoEvento EnderecoEvento { get; set; }
        public virtual EventoApc Apc { get; set; }
        public virtual ICollection<LocalEventoMultiplo> EnderecosMultiplos { get; set; }
        public virtual ICollection<EventoCategoriaPrazo> CategoriaPrazoEvento { get; set; }
        public virtual ICollection<Inscricao> Inscricoes { get; set; }
        public virtual ICollection<Cupom> Cupons { get; set; }
        /// <summary>
        /// Typed IList, unlike the other collections, so callers can index it directly.
        /// </summary>
        public virtual IList<BeneficiariosBoletoEvento> BeneficiariosBoletoEvento { get; set; }
        public virtual ICollection<BeneficiariosCartaoEvento> BeneficiariosCartaoEvento { get; set; }
        public virtual ICollection<MaterialEvento> Materiais { get; set; }
        public virtual ICollection<Trabalho> Trabalhos { get; set; }
        public virtual ICollection<ModeloCertificado> ModelosCertificado { get; set; }
        public virtual ICollection<UsuarioLiberadoEvento> UsuariosLiberados { get; set; }
        /// <summary>
        /// LotesCupons is skipped during data-contract serialization.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public virtual ICollection<LoteCupom> LotesCupons { get; set; }
    }
}
