/*
 * User profile projection with SgunId, login, Guid and photo path, and category and association
 * type held both as text and as an id. It also carries lists of emails, addresses, formations and
 * phones, social links, and adimplence, payment and calendar flags.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class ApcUsuarioModel
    {
        public int SgunId { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public Guid Guid { get; set; }
        public string PathFoto { get; set; }
        public string Categoria { get; set; }
        public int CategoriaId { get; set; }
        public string TipoAssociacao { get; set; }
        public int TipoAssociacaoId { get; set; }
        public List<EmailModel> Emails { get; set; }
        public List<EnderecoModel> Enderecos { get; set; }
        public List<FormacaoModel> Formacoes { get; set; }
        public List<TelefoneModel> Telefones { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Linkedin { get; set; }
        public string Lattes { get; set; }
        public bool IsAdimplente { get; set; }
        public bool InscricaoPaga { get; set; }
        /// <summary>
        /// AnosParticipados is a single string, not a collection of years.
        /// </summary>
        public string AnosParticipados { get; set; }
        public int AnoCongressoLiberado { get; set; }
        public bool PermiteCalendario { get; set; }
        /// <summary>
        /// NotificacaoAula is nullable, so null is kept apart from every numeric value, including
        /// zero.
        /// </summary>
        public int? NotificacaoAula { get; set; }
    }
}
