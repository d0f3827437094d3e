/*
 * Lookup of credential types, referred to by Credenciado.TipoCredencialId.
 */
namespace Data.Entities.ManualEletronico
{
    public class TipoCredencial
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
