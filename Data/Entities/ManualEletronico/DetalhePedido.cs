/*
 * One line of a Pedido: a Produto and its Quantidade, each linked by id and by navigation. No
 * price or total is stored on the line.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class DetalhePedido
    {
        public int Id { get; set; }
        public int PedidoId { get; set; }
        public virtual Pedido Pedido { get; set; }
        public int ProdutoId { get; set; }
        public virtual Produto Produto { get; set; }
        public int Quantidade { get; set; }
        public DateTime DataCadastro { get; set; }
    }
}
