/*
 * A user holding a position, with id, name, photo path, the position as free text and as CargoId
 * and CargoNome, and an integer Ordem.
 */
namespace SgunModels.Models
{
    public class UsuarioCargoModel
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cargo { get; set; }
        public int Ordem { get; set; }
        public string PathFoto { get; set; }
        public int CargoId { get; set; }
        public string CargoNome { get; set; }
    }
}
