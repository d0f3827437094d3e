/*
 * Cash-closing report parameters, and the date arrives as an unchecked string.
 */
namespace SgunModels.Models
{
    public class RelatorioFechamentoCaixaModel
    {
        public string Data { get; set; }
        public string Path { get; set; }
        public string Link { get; set; }
    }
}
