/*
 * Attendance for one event, with the user guids packed into a single string.
 */
namespace SgunModels.Models
{
    public class UpdatePresencaModel
    {
        public int EventoId { get; set; }
        public string Guids { get; set; }
    }
}
