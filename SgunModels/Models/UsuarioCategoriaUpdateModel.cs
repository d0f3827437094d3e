/*
 * Three flags: validation pending, charge finished and file uploaded.
 */
namespace SgunModels.Models
{
    public class UsuarioCategoriaUpdateModel
    {
        public bool AguadandoValidacaoGarnezo { get; set; }
        public bool CobrancaFinalizada { get; set; }
        public bool UploadedFile { get; set; }
    }
}
