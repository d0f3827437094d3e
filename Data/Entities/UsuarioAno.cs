/*
 * Ties a Usuario to one Ano, with optional links through nullable ids to an associated relation, a
 * non-associated relation and a regional. It also holds flags for releasing events and slips.
 */
using Data.Entities.Evento;

namespace Data.Entities
{
    public class UsuarioAno
    {
        public int Id { get; set; }
        public int Ano { get; set; }
        public int UsuarioId { get; set; }
        public virtual Usuario Usuario { get; set; }
        public int? RelUsuarioAssociadoId { get; set; }
        public virtual RelUsuarioAssociado RelUsuarioAssociado { get; set; }
        public int? RelUsuarioNaoAssociadoId { get; set; }
        public virtual RelUsuarioNaoAssociado RelUsuarioNaoAssociado { get; set; }
        public int? RegionalId { get; set; }
        public virtual Regional Regional { get; set; }
        public bool LiberacaoEventos { get; set; }
        public bool LiberacaoBoleto { get; set; }
    }
}
