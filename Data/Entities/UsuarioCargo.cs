namespace Data.Entities
{
    public class UsuarioCargo
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int CargoId { get; set; }
        public virtual Cargo Cargo { get; set; }
    }
}
