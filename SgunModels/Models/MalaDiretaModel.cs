/*
 * Every field except Inativa is a string, dates and EnderecoInvalido included, so the code that
 * reads them must do its own parsing; Inativa defaults to false.
 */
namespace SgunModels.Models
{
    public class MalaDiretaModel
    {
        public string Pdf { get; set; }
        public string Status { get; set; }
        public string Regional { get; set; }
        public string Associacao { get; set; }
        public string CategoriaAssociado { get; set; }
        public string CategoriaNaoAssociado { get; set; }
        public string DataInicial { get; set; }
        public string DataFinal { get; set; }
        public string EnderecoInvalido { get; set; }
        public string Path { get; set; }
        public bool Inativa { get; set; }
        public string Link { get; set; }
        public string AnuidadeAno { get; set; }
    }
}
