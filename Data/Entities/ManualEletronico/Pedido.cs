/*
 * Exhibitor order whose lines sit in DetalhesPedido, paired with DetalhePedido.Pedido through
 * PedidoId.
 */
using System;
using System.Collections.Generic;

namespace Data.Entities.ManualEletronico
{
    public class Pedido
    {
        public int Id { get; set; }
        public int ExpositorId { get; set; }
        public virtual Expositor Expositor { get; set; }
        /// <summary>
        /// Plain integer links to the boleto and card beneficiaries. Both are non-nullable, so
        /// every order carries a value for each.
        /// </summary>
        public int BeneficiarioBoletoId { get; set; }
        public int BeneficiarioCartaoId { get; set; }
        public bool Cancelado { get; set; }
        public DateTime DataCadastro { get; set; }
        public virtual ICollection<DetalhePedido> DetalhesPedido { get; set; }
    }
}
