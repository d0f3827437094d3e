/*
 * Addresses a Cupom to one recipient, identified by login text instead of a user id.
 */
namespace Data.Entities.Evento
{
    public class DestinatarioCupom
    {
        public int Id { get; set; }
        public int CupomId { get; set; }
        public virtual Cupom Cupom { get; set; }
        public string LoginUsuario { get; set; }
    }
}
