/*
 * A batch of registrants to load into one event.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UploadInscritosModel
    {
        public int EventoId { get; set; }
        public List<InscritoModel> Inscritos { get; set; }
    }
}
