/*
 * User record at the centre of the model. It holds login, personal and professional data, social
 * links with visibility flags and status flags, plus navigations to contacts, association links,
 * annuities, credits and events. The database fills two of its columns. Several collections start
 * empty, so a new user can gather children before its first save. SgunEntities maps Cargos to
 * CargoUsuario.UsuarioId and sets Cargo during SaveChanges.
 */
using System;
using System.Collections.Generic;
using Data.Entities.Anuidade;
using Data.Entities.Evento;

namespace Data.Entities
{
    public class Usuario
    {
        /// <summary>
        /// Assigns a fresh Guid and empty lists for eight collections. Cargos, Creditos,
        /// EventosLiberados, Cupoms and UsuarioEvento stay null on a new instance, so code that
        /// adds to them must create the list first.
        /// </summary>
        public Usuario()
        {
            // This value only lasts until the first save. The column is Computed, so EF omits it
            // on insert and reads back the database's value.
            Guid = Guid.NewGuid();
            Telefones = new List<Telefone>();
            Emails = new List<Email>();
            Enderecos = new List<Endereco>();
            Formacoes = new List<Formacao>();
            RelUsuarioAssociado = new List<RelUsuarioAssociado>();
            RelUsuarioNaoAssociado = new List<RelUsuarioNaoAssociado>();
            UsuarioAnos = new List<UsuarioAno>();
            Anuidades = new List<AnuidadeGerada>();
        }

        public int Id { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public Guid Guid { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        public string Nome { get; set; }
        public string NomeCracha { get; set; }
        public string Sexo { get; set; }
        public string Rg { get; set; }
        public string Pis { get; set; }
        public string EstadoCivil { get; set; }
        public DateTime DataNascimento { get; set; }
        /// <summary>
        /// Also Computed: EF never writes DataInclusao and refreshes it from the database after
        /// each insert or update.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public DateTime DataInclusao { get; set; }
        public DateTime DataAlteracao { get; set; }
        /// <summary>
        /// Category and region are bare integers, not navigations. This Regional does not load the
        /// Regional entity.
        /// </summary>
        public int Categoria { get; set; }
        public int Regional { get; set; }
        public string Crm { get; set; }
        public string CrmUf { get; set; }
        public int CrmCategoriaId { get; set; }
        public string Tego { get; set; }
        public string PathFoto { get; set; }
        public string PathPrint { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Linkedin { get; set; }
        public string Lattes { get; set; }
        /// <summary>
        /// Each IsPublic flag pairs with the link above it for the same network.
        /// </summary>
        public bool IsPublicFacebook { get; set; }
        public bool IsPublicTwitter { get; set; }
        public bool IsPublicLinkedin { get; set; }
        public bool IsPublicLattes { get; set; }
        public string SecretariaNome { get; set; }
        public string SecretariaEmail { get; set; }
        public bool NewsLetter { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsInativo { get; set; }
        /// <summary>
        /// These status flags are plain columns, and nothing in this model filters queries by them.
        /// Readers must test IsDeleted and IsInativo themselves.
        /// </summary>
        public bool IsDeleted { get; set; }
        public bool Atualizado { get; set; }
        public bool EnderecoInvalido { get; set; }
        public bool AnuidadePaga { get; set; }
        public bool Falecido { get; set; }
        /// <summary>
        /// Null when no death date is known. It is set independently of the Falecido flag.
        /// </summary>
        public DateTime? DataFalecido { get; set; }
        public int CadastroOrigemCod { get; set; }
        public string CadastroOrigemOutros { get; set; }
        public string DeclaracaoImpostoRendaOMS { get; set; }
        public string CartaConselhoOMS { get; set; }
        public string URLCartaConselhoOMS { get; set; }
        public bool NaoCartaConselhoOMS { get; set; }
        public bool SolicitacaoCartaConselhoOMS { get; set; }
        public string CpfOMS { get; set; }
        public string TegoOMS { get; set; }
        /// <summary>
        /// EF pairs this nullable id with LastModifiedByUsuario by name, so a user with no recorded
        /// modifier holds null.
        /// </summary>
        public int? LastModifiedByUsuarioId { get; set; }
        public virtual Usuario LastModifiedByUsuario { get; set; }
        public virtual InstituicaoResidencia InstituicaoResidencia { get; set; }
        public virtual CategoriaAtualizacao CategoriaAtualizacao { get; set; }
        public virtual UsuarioMobile UsuarioMobile { get; set; }
        public virtual UsuarioResidente UsuarioResidente { get; set; }
        /// <summary>
        /// Single current position, set by SgunEntities.SaveChanges when an open CargoUsuario is
        /// added. It is mapped separately from the Cargos collection.
        /// </summary>
        public virtual CargoUsuario Cargo { get; set; }
        public virtual Associado Associado { get; set; }
        public virtual NaoAssociado NaoAssociado { get; set; }
        /// <summary>
        /// Configured in OnModelCreating as required through CargoUsuario.UsuarioId, with no
        /// navigation back to the user.
        /// </summary>
        public virtual ICollection<CargoUsuario> Cargos { get; set; }
        public virtual ICollection<Telefone> Telefones { get; set; }
        public virtual ICollection<Email> Emails { get; set; }
        public virtual IList<Endereco> Enderecos { get; set; }
        public virtual ICollection<Formacao> Formacoes { get; set; }
        public virtual ICollection<RelUsuarioAssociado> RelUsuarioAssociado { get; set; }
        public virtual ICollection<RelUsuarioNaoAssociado> RelUsuarioNaoAssociado { get; set; }
        public virtual ICollection<UsuarioAno> UsuarioAnos { get; set; }
        public virtual ICollection<AnuidadeGerada> Anuidades { get; set; }
        public virtual ICollection<UsuarioCredito> Creditos { get; set; }
        public virtual ICollection<UsuarioLiberadoEvento> EventosLiberados { get; set; }
        public virtual ICollection<Cupom> Cupoms { get; set; }
        public virtual ICollection<UsuarioEvento> UsuarioEvento { get; set; }
    }
}
