/*
 * One uploaded image as a file name, extension, raw bytes and an IsCna flag.
 */
namespace SgunModels.Models
{
    public class UploadImagemModel
    {
        public string NameFile { get; set; }
        public string Extension { get; set; }
        public byte[] Buffer { get; set; }
        public bool IsCna { get; set; }
    }
}
