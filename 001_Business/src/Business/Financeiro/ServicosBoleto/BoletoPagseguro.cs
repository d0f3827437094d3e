/*
 * Holds the payment link returned for a PagSeguro boleto and hands it back through GetLink.
 */
namespace Business.Financeiro.ServicosBoleto
{
    public class BoletoPagseguro : IPagSeguroBoleto
    {
        private string _link;

        internal BoletoPagseguro(string link)
        {
            _link = link;
        }

        public string GetLink()
        {
            return _link;
        }
    }
}
