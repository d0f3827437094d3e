/*
 * Flat row that joins an event's id, description and score with one user's name, login and postal
 * address. Every address field is a string, so the formatting is whatever the code filling it
 * produced.
 */
namespace SgunModels.Models
{
    public class EventoPontuacaoCnaModel
    {
        public int EventoId { get; set; }
        public string DescricaoEvento { get; set; }
        public int PontuacaoCNA { get; set; }
        public string NomeUsuario { get; set; }
        public string LoginUsuario { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
