/*
 * Extends UsuarioModel with category-update data, associate and non-associate ids, an attendant
 * code, an origin, a PagSeguro hash and seven Has* presence flags.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AtualizacaoUserModel : UsuarioModel
    {
        /// <summary>
        /// Because the class also inherits UsuarioModel, user fields exist both on the object
        /// itself and on this property, independently of each other.
        /// </summary>
        public UsuarioModel Usuario { get; set; }
        public CategoriaAtualizacaoModel CategoriaAtualizacao { get; set; }
        public int AssociadoId { get; set; }
        public int NaoAssociadoId { get; set; }
        public string CodigoAtendente { get; set; }
        public string Origem { get; set; }
        public string HashPagseguro { get; set; }
        public bool HasCrm { get; set; }
        public bool HasTego { get; set; }
        public bool HasInstituicao { get; set; }
        public bool HasEndComercial { get; set; }
        public bool HasTelCelular { get; set; }
        public bool HasTelComercial { get; set; }
        public bool HasTelResidencial { get; set; }
    }
}
