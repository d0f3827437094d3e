/*
 * Catalogue item for exhibitor orders: description, unit, decimal unit price and a Prazo date.
 * DetalhePedido refers to it through ProdutoId.
 */
using System;

namespace Data.Entities.ManualEletronico
{
    public class Produto
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string Unidade { get; set; }
        public decimal PrecoUnitario { get; set; }
        public DateTime Prazo { get; set; }
        public DateTime DataCadastro { get; set; }
        public DateTime DataAtualizacao { get; set; }
    }
}
