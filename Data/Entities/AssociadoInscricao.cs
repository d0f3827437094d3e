/*
 * Records a person's association registration with a creation date and flags for cancelled and
 * sponsored.
 */
using System;

namespace Data.Entities
{
    public class AssociadoInscricao
    {
        public int Id { get; set; }
        public bool Cancelada { get; set; }
        public bool Patrocinado { get; set; }
        public DateTime DataCadastro { get; set; }
        public virtual Pessoa Associado { get; set; }
    }
}
