/*
 * Stores one e-mail address with a public flag; the owning Usuario is skipped during data-contract
 * serialization.
 */
namespace Data.Entities
{
    public class Email
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool IsPublic { get; set; }
        [System.Runtime.Serialization.IgnoreDataMember]
        public virtual Usuario Usuario { get; set; }
    }
}
