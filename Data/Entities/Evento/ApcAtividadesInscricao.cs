/*
 * Enrols a user, by id, in the ApcAtividade given by AtividadeId.
 */
namespace Data.Entities.Evento
{
    public class ApcAtividadesInscricao
    {
        public int Id { get; set; }
        public int UsuarioId { get; set; }
        public int AtividadeId { get; set; }
        public virtual ApcAtividade Atividade { get; set; }
    }
}
