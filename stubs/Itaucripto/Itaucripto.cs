// Stand-in for Itaú's Itaucripto_NET library (Shopline data encryption): Itaú Shopline is not reached, the registered slip is refused.
using System;

namespace Itaucripto_NET
{
    public class Itaucripto
    {
        public string GeraDados(string codigoEmpresa, string pedido, string valor, string tipoPessoa, string chave, string nomeSacado,
            string codigoInscricao, string numeroInscricao, string enderecoSacado, string bairroSacado, string cepSacado, string cidadeSacado,
            string estadoSacado, string dataVencimento, string valorDesconto, string observacao1, string observacao2, string observacao3)
        {
            // Every argument is ignored and the call always throws, whereas the library returns
            // the encrypted data string.
            throw new Exception("Itaú Shopline indisponível neste ambiente: boleto registrado não autorizado.");
        }
    }
}
