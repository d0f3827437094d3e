/*
 * Holds two strings, Estado and Municipio.
 */
namespace SgunModels.Models
{
    public class ConsultaCepModel
    {
        public string Estado { get; set; }
        public string Municipio { get; set; }
    }
}
