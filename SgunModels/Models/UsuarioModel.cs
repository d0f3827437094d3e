/*
 * Full user record with identity and documents, registration data, social links with visibility
 * flags, and admin, inactive, deleted and deceased state. It also holds audit fields and nested
 * lists for phones, emails, addresses, training, association links, annual fees and notes. It
 * holds no logic, and each collection stays null unless a caller fills it.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UsuarioModel
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Sexo { get; set; }
        public string Rg { get; set; }
        public string Pis { get; set; }
        public string EstadoCivil { get; set; }
        /// <summary>
        /// DataNascimento, DataInclusao and DataAlteracao are non-nullable, so an unset value reads
        /// as DateTime.MinValue.
        /// </summary>
        public DateTime DataNascimento { get; set; }
        public DateTime DataInclusao { get; set; }
        public DateTime DataAlteracao { get; set; }
        public int Categoria { get; set; }
        public int Regional { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public int CrmCategoriaId { get; set; }
        public string Tego { get; set; }
        public string PathFoto { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Linkedin { get; set; }
        public string Lattes { get; set; }
        /// <summary>
        /// Each IsPublic flag pairs with the social link of the same name above it.
        /// </summary>
        public bool IsPublicFacebook { get; set; }
        public bool IsPublicTwitter { get; set; }
        public bool IsPublicLinkedin { get; set; }
        public bool IsPublicLattes { get; set; }
        public string SecretariaNome { get; set; }
        public string SecretariaEmail { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsInativo { get; set; }
        public bool IsDeleted { get; set; }
        public bool Atualizado { get; set; }
        public bool EnderecoInvalido { get; set; }
        public bool AnuidadePaga { get; set; }
        public bool Falecido { get; set; }
        /// <summary>
        /// This is nullable, unlike the other dates, and nothing in this class links it to the
        /// Falecido flag.
        /// </summary>
        public DateTime? DataFalecido { get; set; }
        public int? LastModifiedByUsuarioId { get; set; }
        public string LastModifiedByUsuarioNome { get; set; }
        public InstituicaoResidenciaModel InstituicaoResidencia { get; set; }
        public List<TelefoneModel> Telefones { get; set; }
        public List<EmailModel> Emails { get; set; }
        public List<EnderecoModel> Enderecos { get; set; }
        public List<FormacaoModel> Formacoes { get; set; }
        /// <summary>
        /// RelUsuarioAssociadoModel carries the validation and document fields for each association
        /// period.
        /// </summary>
        public List<RelUsuarioAssociadoModel> RelUsuarioAssociado { get; set; }
        public List<RelNaoAssociadoModel> RelUsuarioNaoAssociado { get; set; }
        public List<AnuidadeGeradaModel> Anuidades { get; set; }
        /// <summary>
        /// This single Email is a separate property from the Emails list, and this class keeps no
        /// consistency between them.
        /// </summary>
        public EmailModel Email { get; set; }
        public bool IsAdimplente { get; set; }
        public string Especialidade { get; set; }
        public List<UsuarioObservacaoModel> Observacoes { get; set; }
        /// <summary>
        /// A single registration id on the user record, 0 when unset.
        /// </summary>
        public int InscricaoId { get; set; }
    }
}
