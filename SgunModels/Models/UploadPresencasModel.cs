/*
 * Attendance upload for one event, given as a list of logins.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UploadPresencasModel
    {
        public int EventoId { get; set; }
        public List<string> Login { get; set; }
    }
}
