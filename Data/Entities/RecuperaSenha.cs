using System;

namespace Data.Entities
{
    public class RecuperaSenha
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public DateTime DataInclusao { get; set; }
        public bool Ativo { get; set; }
    }
}
