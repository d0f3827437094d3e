/*
 * Ties a group invoice row to an AssociadoInscricao through its navigation only.
 */
namespace Data.Entities
{
    public class AssociadoGrupoFatura
    {
        public int Id { get; set; }
        public virtual AssociadoInscricao AssociadoInscricao { get; set; }
    }
}
