/*
 * One phone entry with an integer type, DDI, DDD and number as separate strings, plus visibility
 * and messaging consent flags.
 */
namespace SgunModels.Models
{
    public class TelefoneModel
    {
        public int Id { get; set; }
        public int Tipo { get; set; }
        public string TelefoneDDI { get; set; }
        public string TelefoneDDD { get; set; }
        public string Numero { get; set; }
        public bool IsPublic { get; set; }
        public bool AutorizaMensagem { get; set; }
    }
}
