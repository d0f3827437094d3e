/*
 * Plain holder of string properties for card authorization data, from Total to Portador, with no
 * logic of its own.
 */
namespace Business.Utils
{
    public class GetAuthorized
    {
        public string Total { get; set; }
        public string Transacao { get; set; }
        public string Parcelas { get; set; }
        public string Filiacao { get; set; }
        public string NumPedido { get; set; }
        public string NRCartao { get; set; }
        public string CVC2 { get; set; }
        public string Mes { get; set; }
        public string Ano { get; set; }
        public string Portador { get; set; }
    }
}
