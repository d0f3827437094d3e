/*
 * A generated boleto whose only exposed data is a link string.
 */
namespace Business.Financeiro.ServicosBoleto
{
    public interface IPagSeguroBoleto
    {
        string GetLink();
    }
}
