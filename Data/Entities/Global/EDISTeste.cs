/*
 * Holds only an integer Id; no other data is declared.
 */
namespace Data.Entities.Global
{
    public class EDISTeste
    {
        public int Id { get; set; }
    }
}
