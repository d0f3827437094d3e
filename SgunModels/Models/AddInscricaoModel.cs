/*
 * Registration request tying a user id to an event id, with category, resident category, coupon,
 * address id, special need, attendance, association type and boleto beneficiary fields.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class AddInscricaoModel
    {
        public int UsuarioId { get; set; }
        public int EventoId { get; set; }
        public string Categoria { get; set; }
        public int CategoriaResidente { get; set; }
        public string Cupom { get; set; }
        /// <summary>
        /// DarBaixa and ReceberCrachaEmCasa are nullable, so null stays distinct from false; the
        /// other flag, PresencaEvento, defaults to false.
        /// </summary>
        public bool? DarBaixa { get; set; }
        public int EnderecoId { get; set; }
        public string NecessidadeEspecial { get; set; }
        public bool PresencaEvento { get; set; }
        public bool? ReceberCrachaEmCasa { get; set; }
        public string TipoAssociacao { get; set; }
        public int BeneficiarioBoletoEventoId { get; set; }
    }
}
