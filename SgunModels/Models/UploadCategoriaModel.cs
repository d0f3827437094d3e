/*
 * Category document upload for a user: resident category code, specialty, the file bytes and the
 * extension.
 */
namespace SgunModels.Models
{
    public class UploadCategoriaModel
    {
        public int UsuarioId { get; set; }
        public int CategoriaResidente { get; set; }
        public string Especialidade { get; set; }
        public byte[] Buffer { get; set; }
        public string Extension { get; set; }
    }
}
