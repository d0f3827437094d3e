/*
 * Aggregate for one event: scalar settings, dates, counters, and nested lists of registrations,
 * beneficiaries, locations, materials, templates and papers. Every collection and nested object
 * starts null, so readers must check before iterating. Nothing here keeps NumInscritos in step
 * with Inscricoes.Count, or NumAcompanhantesCadastrados in step with any list.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class EventoModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Login { get; set; }
        public string Observacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
        /// <summary>
        /// Non-nullable dates read DateTime.MinValue when unset; only DataLimiteEntregaCracha and
        /// DataLimiteManualEletronico can be null, so only those two can express an absent value.
        /// </summary>
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public DateTime DataInicialInscricoesInternet { get; set; }
        public DateTime DataFinalInscricoesInternet { get; set; }
        public DateTime DataLimiteAcompanhantes { get; set; }
        public DateTime? DataLimiteEntregaCracha { get; set; }
        public DateTime? DataLimiteManualEletronico { get; set; }
        public bool EntregaCrachaEmCasa { get; set; }
        public bool HasAcompanhantes { get; set; }
        public bool InscricaoNoLocal { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsHidden { get; set; }
        public bool MultiplosEnderecos { get; set; }
        public string Initials { get; set; }
        public int NumAcompanhantesCadastrados { get; set; }
        public int NumInscritos { get; set; }
        public int NumeroAcompanhantes { get; set; }
        public int NumeroVagas { get; set; }
        public string PathImagemCertificado { get; set; }
        public int PontuacaoCna { get; set; }
        /// <summary>
        /// Null when no value is set.
        /// </summary>
        public int? RequerInscricaoEventoId { get; set; }
        public decimal ValorAcompanhante { get; set; }
        public decimal ValorSegundaViaCracha { get; set; }
        /// <summary>
        /// LocalEventoId and LocalEvento are separate members, and setting one does not update the
        /// other.
        /// </summary>
        public int LocalEventoId { get; set; }
        public LocalEventoModel LocalEvento { get; set; }
        public EventoApcModel Apc { get; set; }
        /// <summary>
        /// Each InscricaoModel has its own Evento property, so filling both directions builds a
        /// cycle that a serializer would follow.
        /// </summary>
        public List<InscricaoModel> Inscricoes { get; set; }
        public List<BeneficiariosBoletoEventoModel> BeneficiariosBoletoEvento { get; set; }
        public List<BeneficiariosCartaoEventoModel> BeneficiariosCartaoEvento { get; set; }
        public List<EventoCategoriaPrazoModel> CategoriaPrazoEvento { get; set; }
        public List<LocalEventoMultiploModel> EnderecosMultiplos { get; set; }
        public List<MaterialEventoModel> Materiais { get; set; }
        public List<ModeloCertificadoModel> ModelosCertificado { get; set; }
        /// <summary>
        /// Keys are unique ints, so Add with a key already present throws, while the indexer
        /// overwrites the existing value.
        /// </summary>
        public Dictionary<int, string> ResponsaveisCupons { get; set; }
        public List<TrabalhoModel> Trabalhos { get; set; }
        public List<string> LotesCupons { get; set; }
    }
}
