/*
 * Holds a role's id, name, description and an integer Ordem.
 */
namespace SgunModels.Models
{
    public class CargoModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public int Ordem { get; set; }
    }
}
