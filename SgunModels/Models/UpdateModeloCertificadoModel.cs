/*
 * Bundles a certificate template with the images sent alongside it.
 */
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class UpdateModeloCertificadoModel
    {
        public List<UploadImagemModel> Imagens { get; set; }
        public ModeloCertificadoModel ModeloCertificado { get; set; }
    }
}
