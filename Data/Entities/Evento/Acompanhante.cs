/*
 * Records a companion's name for an Inscricao, together with a required CobrancaId.
 */
namespace Data.Entities.Evento
{
    public class Acompanhante
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int InscricaoId { get; set; }
        public virtual Inscricao Inscricao { get; set; }
        public int CobrancaId { get; set; }
    }
}
