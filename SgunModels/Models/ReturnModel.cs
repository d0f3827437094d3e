/*
 * Response envelope with a success flag, a message and an untyped payload that callers must cast.
 */
namespace SgunModels.Models
{
    public class ReturnModel
    {
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
        public object Retorno { get; set; }
    }
}
