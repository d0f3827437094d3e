/*
 * Password recovery request for one user.
 */
using System;

namespace Data.Entities
{
    public class RecuperaSenha
    {
        /// <summary>
        /// New requests start active and stamped with local server time. EF overwrites both values
        /// when it loads stored rows.
        /// </summary>
        public RecuperaSenha()
        {
            DataInclusao = DateTime.Now;
            Ativo = true;
        }

        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public DateTime DataInclusao { get; set; }
        public bool Ativo { get; set; }
    }
}
