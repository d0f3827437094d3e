/*
 * Option row with an id, a description, a decimal price and a boolean Vagas flag.
 */
namespace SgunModels.Models
{
    public class EventoSelectModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public bool Vagas { get; set; }
    }
}
