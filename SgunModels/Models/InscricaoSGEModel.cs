/*
 * Input that can carry a NovoUsuarioSGE and a CategoriaInscricaoSGEModel alongside existing ids,
 * together with payment, discount and course selections; both nested objects are null unless set.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class InscricaoSGEModel
    {
        public NovoUsuarioSGE NovoUsuario { get; set; }
        public CategoriaInscricaoSGEModel NovaCategoria { get; set; }
        public int UsuarioId { get; set; }
        public int InscricaoSGEId { get; set; }
        public int CategoriaInscricaoId { get; set; }
        public int TipoInscricaoId { get; set; }
        public int CategoriaResidente { get; set; }
        public string Atendente { get; set; }
        public string Cupom { get; set; }
        public string Observacao { get; set; }
        public bool AnuidadePaga { get; set; }
        public bool CobrarSomenteAnuidade { get; set; }
        public bool DocumentacaoAprovada { get; set; }
        public decimal DescontoAnuidade { get; set; }
        /// <summary>
        /// Only DescontoInscricao is nullable, so it can hold no value at all, while
        /// DescontoAnuidade reads 0 when unset.
        /// </summary>
        public decimal? DescontoInscricao { get; set; }
        public int FormaPagamento { get; set; }
        /// <summary>
        /// Null unless assigned.
        /// </summary>
        public List<int> Cursos { get; set; }
    }
}
