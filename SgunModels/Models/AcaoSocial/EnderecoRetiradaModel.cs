/*
 * Postal address made of eight string fields, from street and number through neighborhood, city,
 * state and CEP. DoacaoModel holds one as EnderecoRetirada.
 */
namespace SgunModels.Models.AcaoSocial
{
    public class EnderecoRetiradaModel
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string PontoReferencia { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Cep { get; set; }
    }
}
